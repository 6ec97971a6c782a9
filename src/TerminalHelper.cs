using UnityEngine;

/// <summary>
/// Keeps the developer terminal and opens it on request.
/// </summary>
public class TerminalHelper : MonoBehaviour
{
	private Terminal m_terminal;

	public void InitTerminal(Terminal terminal)
	{
		m_terminal = terminal;
	}

	public void OpenTerminal()
	{
		if (m_terminal != null)
		{
			m_terminal.gameObject.SetActive(true);
		}
	}
}
