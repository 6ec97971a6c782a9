/*
 * Shows a popup that reveals crafted artifacts one at a time, with an intro clip followed by a
 * star-rating clip chosen from the artifact's quality. Init must run first: it sets the localized
 * labels, the intro-end callback, the close button handler and the tap-anywhere handler. Show
 * fills the labels, the wing visuals and the modifier lines, then starts or schedules the quality
 * clip. ShowMultiple shows the head of a list and hands Show a completion callback that calls
 * itself again on the rest of the list. m_curNumPlayed is compared against m_numAnimToPlay to
 * choose between the continue label and the close button.
 */
using System.Collections.Generic;
using UnityEngine;

public class CraftArtifactAnimWinController : MonoBehaviour
{
    public GameObject closeButton;
    public UILabel closeButtonLabel;
    public GameObject inputCollider;
    public UILabel titleLabel;
    public UILabel categoryLabel;
    public UISprite categorySprite;
    public UITexture iconTexture;
    public UILabel modifierTitleLabel;
    public UILabel[] modifiers;
    public Animation craftAnim;
    public UILabel continueLabel;
    
    public GameObject wwIcon;
    public GameObject peaceIcon;
    public GameObject wwContainer;
    public GameObject peaceContainer;
    public GameObject wwBackground;
    
    /// <summary>
    /// Clip names on craftAnim. BASE_ANIM is the intro clip, and PlayQualityAnim picks one of the
    /// star clips from the artifact's quality.
    /// </summary>
    private static readonly string BASE_ANIM = "MuseumCraftBaseAnim";
    private static readonly string ANIM_ZERO_STARS = "MuseumCraftAnim_0Stars";
    private static readonly string ANIM_ONE_STAR = "MuseumCraftAnim_1Star";
    private static readonly string ANIM_TWO_STARS = "MuseumCraftAnim_2Stars";
    private static readonly string ANIM_THREE_STARS = "MuseumCraftAnim_3Stars";
    private static readonly string ANIM_FOUR_STARS = "MuseumCraftAnim_4Stars";
    private static readonly string ANIM_FIVE_STARS = "MuseumCraftAnim_5Stars";
    /// <summary>
    /// Uniform icon scale that a fast-forwarded quality clip is forced to reach.
    /// </summary>
    private static readonly float FINAL_TEXTURE_SCALE = 1.35f;
    
    /// <summary>
    /// Runs when the player dismisses the current artifact. Under ShowMultiple it is the callback
    /// that continues with the rest of the list.
    /// </summary>
    private System.Action m_onComplete;
    
    /// <summary>
    /// When true, a tap after the clips finish moves on without the close button. ShowMultiple sets
    /// it for every artifact except the last, and Show clears it for the last.
    /// </summary>
    private bool m_allowClickAnywhere;
    private Artifact m_curArtifact;
    /// <summary>
    /// Planned number of clips for the run: one intro plus one quality clip per artifact. For
    /// example, three artifacts give 4. m_curNumPlayed rises by one per clip started.
    /// </summary>
    private int m_numAnimToPlay;
    private int m_curNumPlayed;
    
    public void Init()
    {
        closeButtonLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("popup_ok");
        continueLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("tap_to_continue");
        modifierTitleLabel.text = Main.GetInstance().miscMessagesMgr.GetWithLoc("artifact_modifier_title");

        // initialize animation controller
        craftAnim.GetComponent<UIAnimationController>().Init(delegate()
        {
            // The intro end callback also starts the quality animation; on the first artifact of a
            // run the timed start in Show plays it only if this has not.
            if (m_curArtifact != null)
            {
                PlayQualityAnim(m_curArtifact);
            }
        });

        // set close button callback
        UIEventListener.Get(closeButton).onClick =
            delegate(GameObject obj)
            {
                DBG.AddEventHistory("craft_artifact_anim_win_close_click");
                if (m_onComplete != null)
                {
                    // reset animation to all zero scale state
                    craftAnim.clip = craftAnim.GetClip(BASE_ANIM);
                    craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0.0f);
                    craftAnim.Sample();
                    craftAnim.Stop();
                    m_onComplete();
                }
            };

        // enable fast forward
        UIEventListener.Get(inputCollider).onClick = delegate(GameObject o)
        {
            if (craftAnim.isPlaying)
            {
                // Jumps every clip state to its last frame. This handler leaves any pending
                // WaitSeconds callback untouched, so the continue label and the close button still
                // change at their scheduled times.
                foreach (AnimationState animState in craftAnim)
                {
                    animState.normalizedTime = 1.0f;
                }

                // if fast forwarding a quality animation, make sure that the scale of the icon is set to the end state
                if (craftAnim.clip.name != BASE_ANIM)
                {
                    // FINAL_TEXTURE_SCALE squared times 3 is the squared length of a uniform
                    // FINAL_TEXTURE_SCALE vector, so any scale short of the final value on all
                    // three axes is snapped to FINAL_TEXTURE_SCALE.
                    if (iconTexture.transform.localScale.sqrMagnitude < FINAL_TEXTURE_SCALE * FINAL_TEXTURE_SCALE * 3.0f)
                    {
                        iconTexture.transform.localScale = FINAL_TEXTURE_SCALE * Vector3.one;
                    }
                }
            }
            else
            {
                // if we don't have to wait for the close button, continue to the next artifact
                if (m_allowClickAnywhere && m_onComplete != null)
                {
                    // reset animation to all zero scale state
                    craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0.0f);
                    craftAnim.Sample();
                    craftAnim.Stop();
                    m_onComplete();
                }
                else
                {
                    // A tap after the clips end on the last artifact, where tap-anywhere is off,
                    // only reveals the close button.
                    closeButton.SetActive(true);
                }
            }
        };
    }
    
    public void Show(Artifact artifact, System.Action onComplete, bool lastOne, bool singleCraft = false)
    {
        // Both fields are replaced on every call. The intro-end callback from Init reads
        // m_curArtifact, so it always plays the artifact being shown now.
        m_onComplete = onComplete;
        m_curArtifact = artifact;
        titleLabel.text = artifact.displayName;
			
        // A WAR artifact puts the category name into a localized template, and a PEACE artifact
        // uses the name alone. Any other wing keeps the previous text.
        if (m_curArtifact.wing == MuseumWing.WAR)
        {
            categoryLabel.text = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("museum_artifact_category_ww"), Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(artifact.category));
        }
        else if (m_curArtifact.wing == MuseumWing.PEACE)
        {
            categoryLabel.text = Main.gameConfig.artifactDisplayConfig.GetCategoryDisplayName(artifact.category);
        }
        
        categorySprite.SetUISpriteNameUsingXmlId(Main.gameConfig.artifactDisplayConfig.GetCategorySpriteName(artifact.category));
        WinMgr.MakePixelPerfectTimesPercent(categorySprite, 0.6f);
			
			
        // For a wing that is neither WAR nor PEACE, all of these objects are turned off.
        wwIcon.SetActive(m_curArtifact.wing == MuseumWing.WAR);
        peaceIcon.SetActive(m_curArtifact.wing == MuseumWing.PEACE);
        wwContainer.SetActive(m_curArtifact.wing == MuseumWing.WAR);
        peaceContainer.SetActive(m_curArtifact.wing == MuseumWing.PEACE);
        wwBackground.SetActive(m_curArtifact.wing == MuseumWing.WAR);

        // Colours are written as 0–255 channel values divided by 255.
        modifierTitleLabel.color = (m_curArtifact.wing == MuseumWing.PEACE) ? 
            new Color(248/255.0f, 246/255.0f, 206/255.0f, 1.0f) : new Color(195/255.0f, 203/255.0f, 231/255.0f, 1.0f);
        modifierTitleLabel.effectColor = (m_curArtifact.wing == MuseumWing.PEACE) ?
            new Color(68/255.0f, 0.0f, 0.0f, 1.0f) : new Color(2/255.0f, 33/255.0f, 75/255.0f, 1.0f);
        
        // The modifiers label array must have at least as many entries as artifact.modifiers, or
        // indexing throws. Labels beyond the count, or whose config is missing, keep their old
        // text and colour.
        for (int i = 0; i < artifact.modifiers.Count; i++)
        {
            ArtifactModifier curModifier = artifact.modifiers[i];
            ArtifactModifierConfig artifactModifierConfig = Main.gameConfig.artifactModifierConfigs.GetValueOrDefault(curModifier.modifierId);
            if (artifactModifierConfig != null)
            {
                string prefix = artifactModifierConfig.GetPrefix();
                string suffix = artifactModifierConfig.GetSuffix();
                
                modifiers[i].text = artifactModifierConfig.GetDisplayName() + " " + prefix + NumericFormatter.ToDelimitedString(curModifier.GetAmount()) + suffix;
                // slot # < patternQuality -> not exceeded
                if (i < (int)artifact.quality)
                {
                    modifiers[i].color = new Color(1f, 1f, 1f, 1f);
                }
                else
                {
                    modifiers[i].color = new Color(0.6f, 0.6f, 0.6f, 1f);
                }
            }
        }
        
        Util.SetArtifactTexture(iconTexture, artifact);


        // There are three cases. A single craft starts the intro here itself. When m_curNumPlayed
        // is 1, only the intro has run, which is the first artifact of a run, so the quality clip
        // waits out the intro's length. Otherwise the intro is over and the quality clip starts at
        // once.
        if (singleCraft)
        {
            m_curNumPlayed = 0;
            // Two clips: the intro, then the quality clip that the intro-end callback starts.
            m_numAnimToPlay = 2;

            // play intro animation
            craftAnim.clip = craftAnim.GetClip(BASE_ANIM);
            craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0.0f);
            craftAnim.Sample();
            craftAnim.Play(BASE_ANIM, PlayMode.StopAll);
            m_curNumPlayed++;
        }
        else if (m_curNumPlayed == 1)
        {
            // wait until intro anim ends
            Util.WaitSeconds(craftAnim.clip.length, delegate()
                {
                    // Skips the play when the intro-end callback has already switched to a quality
                    // clip.
                    if (craftAnim.clip.name == BASE_ANIM)
                    {
                        PlayQualityAnim(m_curArtifact);
                    }
                });
        }
        else
        {
            PlayQualityAnim(m_curArtifact);
        }

        // set buttons
        if (lastOne)
        {
            m_allowClickAnywhere = false;
            closeButton.SetActive(true);
        }
        else
        {
            // A non-last artifact keeps the close button hidden until the PlayQualityAnim timer or
            // a tap decides.
            closeButton.SetActive(false);
        }
    }

    public void ShowMultiple(List<Artifact> artifacts, System.Action onComplete, bool firstOne = false)
    {
        // One artifact left means it is shown as the last one. firstOne is passed on as
        // singleCraft, so a one-item list on the first call also plays the intro.
        if (artifacts.Count == 1)
        {
            Show(artifacts[0], onComplete, true, firstOne);
        }
        else
        {
            if (firstOne)
            {
                m_curNumPlayed = 0;
                m_numAnimToPlay = 1 + artifacts.Count;

                // play intro animation
                craftAnim.clip = craftAnim.GetClip(BASE_ANIM);
                craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0.0f);
                craftAnim.Sample();
                craftAnim.Play(BASE_ANIM);
                m_curNumPlayed++;
            }

            m_allowClickAnywhere = true;
            Artifact curArtifact = artifacts[0];
            // This changes the caller's list in place, and each recursive step removes one more
            // item.
            artifacts.RemoveAt(0);

            Show(curArtifact, delegate()
                {
                    // firstOne defaults to false here, so the intro and the clip count are not
                    // reset between artifacts.
                    ShowMultiple(artifacts, onComplete);
                }, false);
        }
    }

    private void PlayQualityAnim(Artifact artifact)
    {
        if (craftAnim.isPlaying)
        {
            craftAnim.Stop();
        }
        // play quality animation
        string qualityAnim = ANIM_ZERO_STARS;
        // Any quality not listed keeps the zero-star clip.
        switch (artifact.quality)
        {
        case ArtifactQuality.STANDARD:
            qualityAnim = ANIM_ONE_STAR;
            break;
        case ArtifactQuality.REMARKABLE:
            qualityAnim = ANIM_TWO_STARS;
            break;
        case ArtifactQuality.EXCEPTIONAL:
            qualityAnim = ANIM_THREE_STARS;
            break;
        case ArtifactQuality.IMMACULATE:
            qualityAnim = ANIM_FOUR_STARS;
            break;
        case ArtifactQuality.PRISTINE:
            qualityAnim = ANIM_FIVE_STARS;
            break;
        default:
            break;
        }
        
        craftAnim.clip = craftAnim.GetClip(qualityAnim);
        craftAnim.clip.SampleAnimation(craftAnim.gameObject, 0.0f);
        craftAnim.Play(qualityAnim, PlayMode.StopAll);
        m_curNumPlayed++;
        // Once the clip's length has passed, the continue label shows if clips remain, and
        // otherwise the close button shows. For example, with three artifacts the plan is 4: after
        // the first quality clip the count is 2, so continue shows, and after the third it is 4,
        // so close shows.
        Util.WaitSeconds(craftAnim.clip.length, delegate()
            {
                // continue if more artifacts to show
                if (m_curNumPlayed < m_numAnimToPlay)
                {
                    continueLabel.gameObject.SetActive(true);
                    closeButton.SetActive(false);
                }
                else
                {
                    continueLabel.gameObject.SetActive(false);
                    closeButton.SetActive(true);
                }
            });
    }
}
