using UnityEngine;

/// <summary>
/// One exhibit of a category in the swap window: the artifact on show there, or empty. A tap
/// hands the exhibit's artifact to the swap window, which replaces it with the one it moves.
/// </summary>
public class MuseumExhibitSlotController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel nameLabel;
	public UILabel levelLabel;
	public GameObject[] stars;
	public UITexture iconTexture;
	public GameObject emptyLabel;
	public GameObject currentBadge;

	private Artifact m_artifact;
	private ArtifactSwapWinController m_owner;

	public void Init()
	{
		UIEventListener.Get(gameObject).onClick = go =>
		{
			DBG.AddEventHistory("museum_exhibit_slot_click");
			if (m_owner != null)
			{
				m_owner.ChooseArtifact(m_artifact);
			}
		};
	}

	/// <summary>
	/// index is the exhibit's slot in its category; a null owner makes the slot not tappable.
	/// The moved artifact, when already on show here, is marked.
	/// </summary>
	public void Show(Artifact artifact, ArtifactCategory category, MuseumWing wing, EntityController museum, int index, Artifact movedArtifact, ArtifactSwapWinController owner)
	{
		m_artifact = artifact;
		m_owner = owner;
		titleLabel.text = Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(category) + " " + (index + 1);
		ArtifactInventorySlotController.ShowArtifact(artifact, nameLabel, levelLabel, stars, iconTexture);
		emptyLabel.SetActive(artifact == null);
		currentBadge.SetActive(artifact != null && artifact == movedArtifact);
	}
}
