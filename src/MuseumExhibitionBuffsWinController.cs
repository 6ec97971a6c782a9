/*
 * Fills one label per modifier of the artifact. Label i shows modifier i only when the artifact
 * has that many modifiers and the modifier id has a config; every other label is hidden. Init
 * wires the close button and hides the window, and Show can be called again to refresh it.
 */
using UnityEngine;

/// <summary>
/// The bonuses (modifiers) an artifact gives; modifier slots past its quality are greyed out.
/// </summary>
public class MuseumExhibitionBuffsWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel[] modifierLabels;
	public GameObject closeButton;

	public void Init()
	{
		UIEventListener.Get(closeButton).onClick = go =>
		{
			DBG.AddEventHistory("museum_buffs_close_click");
			gameObject.SetActive(false);
		};
		gameObject.SetActive(false);
	}

	public void Show(Artifact artifact)
	{
		titleLabel.text = artifact.displayName;
		for (int i = 0; i < modifierLabels.Length; i++)
		{
			ArtifactModifierConfig config = null;
			// config stays null when shown is false and is read only in the shown branch.
			bool shown = i < artifact.modifiers.Count && Main.gameConfig.artifactModifierConfigs.TryGetValue(artifact.modifiers[i].modifierId, out config);
			modifierLabels[i].gameObject.SetActive(shown);
			if (shown)
			{
				modifierLabels[i].text = config.GetDisplayName() + " " + config.GetPrefix() + NumericFormatter.ToDelimitedString(artifact.modifiers[i].GetAmount()) + config.GetSuffix();
				// Example: if artifact.quality casts to 2, labels 0 and 1 are white and labels 2
				// and up are grey.
				modifierLabels[i].color = (i < (int)artifact.quality) ? Color.white : new Color(0.6f, 0.6f, 0.6f, 1f);
			}
		}
	}
}
