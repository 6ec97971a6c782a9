using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The globe behind the loading screen. EnterWorld and OnAppEnterAnimation play its zoom into the
/// world, then hide it and run the callback.
/// </summary>
public class LoadingGlobeWinController : MonoBehaviour
{
	public const string ENTER_WORLD_ANIM = "GlobeEnterWorld";
	public const string APP_ENTER_ANIM = "GlobeAppEnter";

	public UILabel versionLabel;
	public Animation globeAnim;

	public void EnterWorld(Action onDone)
	{
		PlayAndHide(ENTER_WORLD_ANIM, onDone);
	}

	public void OnAppEnterAnimation(Action onDone)
	{
		PlayAndHide(APP_ENTER_ANIM, onDone);
	}

	/// <summary>
	/// Back to the globe's start pose for the next start-up.
	/// </summary>
	public void OnHardReset()
	{
		StopAllCoroutines();
		if (globeAnim != null)
		{
			globeAnim.Stop();
		}
	}

	private void PlayAndHide(string animName, Action onDone)
	{
		AnimationClip clip = (globeAnim != null) ? globeAnim.GetClip(animName) : null;
		if (clip == null || !gameObject.activeInHierarchy)
		{
			Finish(onDone);
			return;
		}
		globeAnim.Play(animName, PlayMode.StopAll);
		StartCoroutine(FinishAfter(clip.length, onDone));
	}

	private IEnumerator FinishAfter(float seconds, Action onDone)
	{
		yield return new WaitForSeconds(seconds);
		Finish(onDone);
	}

	private void Finish(Action onDone)
	{
		gameObject.SetActive(false);
		if (onDone != null)
		{
			onDone();
		}
	}
}
