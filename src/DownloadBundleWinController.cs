using System;
using UnityEngine;

/// <summary>
/// The prompt to download more asset bundles for a gate. Confirm and deny run their action; the
/// checkbox variant passes whether the box is ticked. Without its parts (no prefab) the prompt is
/// only logged.
/// </summary>
public class DownloadBundleWinController : MonoBehaviour
{
	public UILabel bodyLabel;
	public GameObject confirmButton;
	public UILabel confirmLabel;
	public GameObject denyButton;
	public GameObject checkbox;
	public GameObject checkmark;

	public Main.DownloadGate DownloadGate;

	public void Setup(string body, Action onConfirm, Action onDeny, Main.DownloadGate gate)
	{
		if (Show(body, null, gate, false))
		{
			UIEventListener.Get(confirmButton).onClick = go => onConfirm();
			UIEventListener.Get(denyButton).onClick = go => onDeny();
		}
	}

	public void SetupWithCheckbox(string body, string buttonLabel, Action<bool> onConfirm, Action<bool> onDeny, Main.DownloadGate gate)
	{
		if (Show(body, buttonLabel, gate, true))
		{
			UIEventListener.Get(confirmButton).onClick = go => onConfirm(checkmark.activeSelf);
			UIEventListener.Get(denyButton).onClick = go => onDeny(checkmark.activeSelf);
			UIEventListener.Get(checkbox).onClick = go => checkmark.SetActive(!checkmark.activeSelf);
		}
	}

	private bool Show(string body, string buttonLabel, Main.DownloadGate gate, bool withCheckbox)
	{
		DownloadGate = gate;
		if (bodyLabel == null)
		{
			DBG.Log("[WinMgr] download prompt for " + gate + " not shown: " + body, DBG.LogSeverity.WARN);
			return false;
		}
		bodyLabel.text = body;
		if (buttonLabel != null)
		{
			confirmLabel.text = buttonLabel;
		}
		checkbox.SetActive(withCheckbox);
		checkmark.SetActive(false);
		return true;
	}

	private void OnEnable()
	{
		WinMgr.GetInstance().AddOpenedWindow(gameObject);
	}

	private void OnDisable()
	{
		WinMgr.GetInstance().RemoveOpenedWindow(gameObject);
	}
}
