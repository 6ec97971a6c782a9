/*
 * Plain data holders for command-line switch parsing: a per-switch parse result, a switch
 * definition pairing an ID string with whether it takes trailing text, and a set of allowed
 * sub-characters.
 */
using System.Collections;

namespace SevenZip.CommandLineParser
{
    public class SwitchResult
    {
        public bool ThereIs;
        public bool WithMinus;
        public ArrayList PostStrings = new ArrayList();
        public int PostCharIndex;

        /// <summary>
        /// Only ThereIs is set here; the other fields keep their defaults, so PostStrings starts as
        /// an empty list.
        /// </summary>
        public SwitchResult()
        {
            ThereIs = false;
        }
    }

    public class CommandForm
    {
        #region Property
        public string IDString = "";
        public bool PostStringMode = false;
        #endregion

        public CommandForm(string idString, bool postStringMode)
        {
            IDString = idString;
            PostStringMode = postStringMode;
        }
    }

    class CommandSubCharsSet
    {
        public string Chars = "";
        public bool EmptyAllowed = false;
    }
}
