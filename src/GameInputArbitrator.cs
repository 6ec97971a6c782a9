using UnityEngine;

/// <summary>
/// Decides what the player's input goes to: the world (selecting entities, moving the camera)
/// while no window has it, or nothing while a window is open. It holds the selected entity and
/// the two camera helpers (home and world war).
/// </summary>
public class GameInputArbitrator
{
	private CameraHelper m_cameraHelper;
	private WWCameraHelper m_wwCameraHelper;
	private EntityController m_selected;
	private bool m_inputEnabled;

	public void Init()
	{
		m_cameraHelper = new CameraHelper();
		m_wwCameraHelper = new WWCameraHelper();
		ResetEverything();
		// Idle time counts from here.
		GlobalVars.lastInputTime = Main.GetLocalTime();
	}

	public CameraHelper GetCameraHelper()
	{
		return m_cameraHelper;
	}

	public WWCameraHelper GetWWCameraHelper()
	{
		return m_wwCameraHelper;
	}

	/// <summary>
	/// A window takes the input: the selection is dropped and the world gets no input until
	/// EnableInput.
	/// </summary>
	public void OnOpenWindow()
	{
		DoUnselect(false);
		m_inputEnabled = false;
	}

	public void EnableInput()
	{
		m_inputEnabled = true;
	}

	public void OnEndAttack()
	{
		DoUnselect(false);
		m_inputEnabled = true;
	}

	public void ResetEverything()
	{
		DoUnselect(false);
		m_inputEnabled = true;
	}

	/// <summary>
	/// Nothing in this client reads the camera dampening, so switching it has no effect.
	/// </summary>
	public void EnableCameraDampening()
	{
	}

	public void DisableCameraDampening()
	{
	}

	public EntityController GetSelected()
	{
		return m_selected;
	}

	public void DoSelect(EntityController ec, bool playSound)
	{
		if (!m_inputEnabled || ec == null)
		{
			return;
		}
		if (m_selected != null && m_selected != ec)
		{
			m_selected.Unselect();
		}
		m_selected = ec;
		ec.Select();
		GlobalVars.lastInputTime = Main.GetLocalTime();
	}

	public void DoUnselect(bool playSound)
	{
		if (m_selected != null)
		{
			m_selected.Unselect();
			m_selected = null;
		}
	}

	/// <summary>
	/// A selected entity that has gone from the world is unselected.
	/// </summary>
	public void Tick()
	{
		if (m_selected != null && (m_selected.gameObject == null || !m_selected.gameObject.activeInHierarchy))
		{
			m_selected = null;
		}
	}

	/// <summary>
	/// Idle means no input for GlobalVars.AFK_TIME_MILLIS.
	/// </summary>
	public bool HasBeenIdle()
	{
		return (Main.GetLocalTime() - GlobalVars.lastInputTime) * 1000.0 > GlobalVars.AFK_TIME_MILLIS;
	}

	/// <summary>
	/// There is no on-screen keyboard on this platform; the terminal window takes the typing.
	/// </summary>
	public void ShowKeyboard()
	{
		DBG.Log("[Input] no on-screen keyboard here; opening the terminal", DBG.LogSeverity.INFO);
		Main.GetInstance().terminalHelper.OpenTerminal();
	}

	/// <summary>
	/// Commands typed on the on-screen keyboard run here, after the frame; with no on-screen
	/// keyboard (ShowKeyboard) none are ever typed.
	/// </summary>
	public void ExecuteKeyboardCommand()
	{
	}
}
