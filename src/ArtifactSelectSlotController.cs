using UnityEngine;

/// <summary>
/// A cell of the artifact select list. The null artifact is the entry that clears the exhibit.
/// A tap selects the cell's artifact; the info button shows its bonuses.
/// </summary>
public class ArtifactSelectSlotController : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel levelLabel;
	public GameObject[] stars;
	public UITexture iconTexture;
	public GameObject unassignEntry;
	public UILabel unassignLabel;
	public GameObject selectedFrame;
	public GameObject upgradingBadge;
	public GameObject infoButton;

	public void Init(Artifact artifact, ArtifactSelectWinController owner)
	{
		ArtifactInventorySlotController.ShowArtifact(artifact, nameLabel, levelLabel, stars, iconTexture);
		unassignEntry.SetActive(artifact == null);
		if (artifact == null)
		{
			unassignLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_unassign_artifact_title");
		}
		selectedFrame.SetActive(owner.GetSelected() == artifact);
		upgradingBadge.SetActive(artifact != null && artifact.IsUpgrading());
		infoButton.SetActive(artifact != null);

		UIEventListener.Get(gameObject).onClick = go =>
		{
			DBG.AddEventHistory("artifact_select_slot_click");
			owner.SetSelected(artifact);
		};
		UIEventListener.Get(infoButton).onClick = go => owner.ShowBuff(artifact);
	}
}
