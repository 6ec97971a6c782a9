using System;
using UnityEngine;

/// <summary>
/// A popup with a title, a body and up to two buttons (ok and cancel) plus a close button. The
/// ok button runs its action and hides the popup; cancel and close run theirs and hide it. An
/// update action, if given, runs every frame while the popup is up. A popup with an entry action
/// (the AFK check) has the player type into entryLabel; ok then hands the entry to the action and
/// the popup stays up until the action hides it. closeButton and entryLabel are optional.
/// </summary>
public class PopupWinController : MonoBehaviour
{
	public UILabel titleLabel;
	public UILabel bodyLabel;
	public GameObject okButton;
	public UILabel okLabel;
	public GameObject cancelButton;
	public UILabel cancelLabel;
	public GameObject closeButton;
	public UILabel entryLabel;

	private Action m_onOk;
	private Action m_onCancel;
	private Action m_onClose;
	private Action<PopupWinController> m_onUpdate;
	private Action<string> m_onEntry;

	public void Setup(string title, string body, Action onOk, string okText, Action onCancel, string cancelText, Action onClose)
	{
		m_onOk = onOk;
		m_onCancel = onCancel;
		m_onClose = onClose;
		m_onUpdate = null;
		m_onEntry = null;
		if (entryLabel != null)
		{
			entryLabel.text = string.Empty;
			entryLabel.gameObject.SetActive(false);
		}
		titleLabel.text = title;
		bodyLabel.text = body;
		okLabel.text = okText;
		cancelButton.SetActive(cancelText != null);
		if (cancelText != null)
		{
			cancelLabel.text = cancelText;
		}
		if (closeButton != null)
		{
			closeButton.SetActive(onClose != null);
			UIEventListener.Get(closeButton).onClick = go => Close();
		}
		UIEventListener.Get(okButton).onClick = go => OnOk();
		UIEventListener.Get(cancelButton).onClick = go => Cancel();
	}

	public void SetOnUpdate(Action<PopupWinController> onUpdate)
	{
		m_onUpdate = onUpdate;
	}

	public void SetOnEntry(Action<string> onEntry)
	{
		m_onEntry = onEntry;
		entryLabel.gameObject.SetActive(true);
	}

	private void OnOk()
	{
		if (m_onEntry != null)
		{
			Submit(entryLabel.text);
		}
		else
		{
			DoAndHide();
		}
	}

	public void DoAndHide()
	{
		Hide(m_onOk);
	}

	public void Cancel()
	{
		Hide(m_onCancel);
	}

	public void Close()
	{
		Hide(m_onClose);
	}

	private void Submit(string entry)
	{
		if (m_onEntry != null)
		{
			m_onEntry(entry);
		}
	}

	private void Hide(Action action)
	{
		m_onUpdate = null;
		gameObject.SetActive(false);
		if (action != null)
		{
			action();
		}
	}

	private void Update()
	{
		if (m_onUpdate != null)
		{
			m_onUpdate(this);
		}
	}
}
