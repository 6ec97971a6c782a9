/*
 * Drives the two-step account sync window: a landing view shows the incoming account beside the
 * current one, and a confirm view asks the player to commit to one of them. The DisplayGameFiles
 * overload with arguments stores the incoming user id and fills both select slots. A landing
 * button then calls DisplayConfirmedGame, which records the chosen path in overwrite and copies
 * that slot's label text into the confirm slot. The confirm button reads overwrite and loadId to
 * either overwrite the Google Play connection or log in by the stored id, then hides the window.
 * The deny button returns to the landing view.
 */
using UnityEngine;

public class AccountSyncWinController : MonoBehaviour
{
    public GameObject confirmWin;
    public GameObject landingWin;

    public AccountSyncSlotController loadGameSlot;
    public AccountSyncSlotController overwriteGameSlot;
    public AccountSyncSlotController confirmGameSlot;

    public GameObject landingOverwriteButton;
    public UILabel overwriteButtonLabel;
    public GameObject landingLoadButton;
    public UILabel loadButtonLabel;
    public GameObject confirmLoadButton;
    public UILabel confirmLoadButtonLabel;
    public GameObject confirmDenyButton;
    public UILabel confirmDenyButtonLabel;
    public UILabel landingTitleLabel;
    public UILabel landingDescLabel;
    public UILabel confTitleLabel;
    public UILabel confDescLabel;

    /// <summary>
    /// Set only by the DisplayGameFiles overload that takes a user id; the confirm button passes it
    /// to LoginByID when overwrite is false.
    /// </summary>
    private int loadId = -1;
    /// <summary>
    /// True when the confirm view was opened from the overwrite button; the confirm button reads it
    /// to pick its action.
    /// </summary>
    private bool overwrite;

    /// <summary>
    /// Sets the fixed button and heading text and wires all four button handlers. The handlers read
    /// slot labels and fields at click time, so the later Display calls decide what they act on.
    /// </summary>
    public void Init()
    {
        landingTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_title");
        landingDescLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_desc");
        overwriteButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_overwritebutton");
        loadButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_loadbutton");
        confirmLoadButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_confirmbutton");
        confirmDenyButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("account_sync_returnbutton");

        // Passes the label text already shown in the overwrite slot, so the confirm slot repeats
        // exactly what the landing view displayed.
        UIEventListener.Get(landingOverwriteButton).onClick = delegate (GameObject go)
        {
            DisplayConfirmedGame(false, this.overwriteGameSlot.nameLabel.text, this.overwriteGameSlot.allianceLabel.text, this.overwriteGameSlot.ageLabel.text, this.overwriteGameSlot.medalLabel.text);
        };

        UIEventListener.Get(landingLoadButton).onClick = delegate (GameObject go)
        {
            DisplayConfirmedGame(true, this.loadGameSlot.nameLabel.text, this.loadGameSlot.allianceLabel.text, this.loadGameSlot.ageLabel.text, this.loadGameSlot.medalLabel.text);
        };
        // The callback given to OverwriteConnection ignores its result, and the window is hidden
        // right after either call without waiting for it.
        UIEventListener.Get(confirmLoadButton).onClick = delegate (GameObject go)
        {
            if (overwrite)
            {
                SocialNetworkMgr.instance.OverwriteConnection(SocialNetwork.GOOGLEPLAY, delegate (bool success) { });
            }
            else
            {
                Main.GetInstance().LoginByID(loadId, true);
            }

            WinMgr.GetInstance().HideAccountSyncWin();
        };

        // Returns to the landing view without clearing any slot, so the earlier slot text stays
        // visible.
        UIEventListener.Get(confirmDenyButton).onClick = delegate (GameObject go)
        {
            DisplayGameFiles();
        };
    }

    /// <summary>
    /// Formats both select slots with empty values and a zero medal count, so their labels show the
    /// localized formats with nothing filled in, and empties the confirm slot.
    /// </summary>
    public void ResetSlots()
    {
        loadGameSlot.SetSelectSlot(true,string.Empty,string.Empty,string.Empty,0);
        overwriteGameSlot.SetSelectSlot(false, string.Empty, string.Empty, string.Empty, 0);
        confirmGameSlot.SetConfirmSlot(string.Empty, string.Empty, string.Empty, string.Empty);
    }

    /// <summary>
    /// Switches to the landing view only, keeping whatever slot text is already there.
    /// </summary>
    public void DisplayGameFiles()
    {
        landingWin.gameObject.SetActive(true);
        confirmWin.gameObject.SetActive(false);
    }

    /// <summary>
    /// The load slot shows the passed account. The overwrite slot shows the current player's name,
    /// alliance, age and rating from the player model, with the rating cast to int for the medal
    /// count.
    /// </summary>
    public void DisplayGameFiles(int userId,string name,string alliance, int age, int medals)
    {
        loadId = userId;
        PlayerModel p = Main.GetInstance().pm;

        this.landingWin.gameObject.SetActive(true);
        this.confirmWin.gameObject.SetActive(false);
    
        loadGameSlot.SetSelectSlot(true, name, alliance, Age.GetAgeName(age), medals);
        overwriteGameSlot.SetSelectSlot(false, p.id.name, p.GetAllianceName(), Age.GetAgeName(p.GetAge()), (int) Main.GetInstance().psm.rating);
    }

    /// <summary>
    /// load is true when the load button was pressed, so overwrite is stored as its inverse for the
    /// confirm handler.
    /// </summary>
    public void DisplayConfirmedGame(bool load, string name, string alliance, string age, string medals)
    {
        overwrite = !load;
        landingWin.gameObject.SetActive(false);
        confirmWin.gameObject.SetActive(true);
        confTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("account_sync_title");
        if (load)
        {
            confDescLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("account_sync_confirm_load");
        }
        else
        {
            confDescLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc ("account_sync_confirm_overwrite");
        }

        confirmGameSlot.SetConfirmSlot(name, alliance, age, medals);
    }
}
