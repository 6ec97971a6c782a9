/*
 * Fills one slot panel of the account sync window with a title and a player's name, alliance, age
 * and medal count. SetSelectSlot builds localized format strings from raw values. SetConfirmSlot
 * copies finished text straight into the labels, so the confirm slot can reuse what a select slot
 * already shows.
 */
using UnityEngine;

public class AccountSyncSlotController : MonoBehaviour
{
    public UILabel titleLabel;
    public UILabel nameLabel;
    public UILabel allianceLabel;
    public UILabel ageLabel;
    public UILabel medalLabel;

    /// <summary>
    /// Clears the four detail labels but leaves the title as it is.
    /// </summary>
    public void ResetUI()
    {
        nameLabel.text = string.Empty;
        allianceLabel.text = string.Empty;
        ageLabel.text = string.Empty;
        medalLabel.text = string.Empty;
    }

    /// <summary>
    /// load picks the load title over the overwrite title. Name and alliance are unescaped before
    /// they go into the localized format strings, while age goes in as given.
    /// </summary>
    public void SetSelectSlot(bool load, string name, string alliance, string age, int medals)
    {
        if (load)
        {
            titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_load_title");
        }
        else
        {
            titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_overwrite_title");
        }

        nameLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_slot_name"), Util.TotallyUnEscape(name));
        allianceLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_slot_alliance"), Util.TotallyUnEscape(alliance));
        ageLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_slot_age"), age);
        medalLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_slot_medals"), medals.ToString());

    }

    /// <summary>
    /// Takes finished label text, such as text read back from a select slot's labels, so nothing is
    /// formatted or unescaped here.
    /// </summary>
    public void SetConfirmSlot(string name, string alliance, string age, string medals)
    {
        titleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_selected_title");
        nameLabel.text = name;
        allianceLabel.text = alliance;
        ageLabel.text = age;
        medalLabel.text = medals;
    }
}
