using System;

/// <summary>
/// One-button native alerts, shown through NativeServices; DismissDialogue forgets the alert on
/// screen so its button no longer answers.
/// </summary>
public class NativeAlertManager
{
	private static NativeAlertManager m_instance;

	public static NativeAlertManager Instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new NativeAlertManager();
			}
			return m_instance;
		}
	}

	public void ShowNativeAlertWithMsgAndBtn(string title, string message, string button, Action onClick)
	{
		NativeServices.ShowNativeAlert(title, message, button, onClick);
	}

	public void DismissDialogue()
	{
		NativeServices.WipeNativePrompts();
	}
}
