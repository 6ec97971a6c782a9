// Stand-in for UnityEngine.TextAsset (Unity engine): a text or binary file loaded by Resources.Load.
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		public TextAsset() : this(new byte[0])
		{
		}

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
		}

		public string text
		{
			get { return new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); }
		}
	}
}
