using UnityEngine;

/// <summary>
/// One artifact in a list: name, level, quality stars, icon, and a badge when it is on show. A
/// tap shows its bonuses in the swap window, or picks it in the inventory.
/// </summary>
public class ArtifactInventorySlotController : MonoBehaviour
{
	public UILabel nameLabel;
	public UILabel levelLabel;
	public GameObject[] stars;
	public UITexture iconTexture;
	public GameObject onShowBadge;
	public GameObject upgradingBadge;

	private Artifact m_artifact;
	private MonoBehaviour m_owner;

	public void Init(Artifact artifact, bool onShow, MonoBehaviour owner)
	{
		m_artifact = artifact;
		m_owner = owner;
		ShowArtifact(artifact, nameLabel, levelLabel, stars, iconTexture);
		onShowBadge.SetActive(onShow);
		upgradingBadge.SetActive(artifact != null && artifact.IsUpgrading());
		UIEventListener.Get(gameObject).onClick = go => OnTap();
	}

	private void OnTap()
	{
		if (m_artifact == null)
		{
			return;
		}
		ArtifactSwapWinController swapWin = m_owner as ArtifactSwapWinController;
		if (swapWin != null)
		{
			swapWin.ShowBuff(m_artifact);
		}
		ArtifactInventoryWinController inventoryWin = m_owner as ArtifactInventoryWinController;
		if (inventoryWin != null)
		{
			inventoryWin.PickArtifact(m_artifact);
		}
	}

	/// <summary>
	/// Fills an artifact's name, level, stars (one per quality step) and icon; null empties them.
	/// </summary>
	public static void ShowArtifact(Artifact artifact, UILabel name, UILabel level, GameObject[] stars, UITexture icon)
	{
		name.text = (artifact != null) ? artifact.displayName : string.Empty;
		level.text = (artifact != null) ? NumericFormatter.ToDelimitedString(artifact.level) : string.Empty;
		for (int i = 0; i < stars.Length; i++)
		{
			stars[i].SetActive(artifact != null && i < (int)artifact.quality);
		}
		icon.gameObject.SetActive(artifact != null);
		if (artifact != null)
		{
			Util.SetArtifactTexture(icon, artifact);
		}
	}
}
