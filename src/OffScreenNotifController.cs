using UnityEngine;

/// <summary>
/// The marker of one registered entity. It lives in the default bounds panel, and in the
/// selected bounds panel while its entity is the selected one.
/// </summary>
public class OffScreenNotifController : MonoBehaviour
{
	private GameObject m_target;
	private EntityController m_targetEntity;
	private UIPanel m_defaultPanel;
	private UIPanel m_selectedPanel;

	public void Init(GameObject target, UIPanel defaultPanel, UIPanel selectedPanel)
	{
		m_target = target;
		m_targetEntity = target.GetComponent<EntityController>();
		m_defaultPanel = defaultPanel;
		m_selectedPanel = selectedPanel;
		SetPanel(defaultPanel);
	}

	public GameObject GetTarget()
	{
		return m_target;
	}

	/// <summary>
	/// Lets go of the target before the marker goes back to the pool.
	/// </summary>
	public void PrepareToDeregister()
	{
		m_target = null;
		m_targetEntity = null;
		SetPanel(m_defaultPanel);
	}

	private void SetPanel(UIPanel panel)
	{
		if (panel != null && transform.parent != panel.transform)
		{
			transform.SetParent(panel.transform, false);
		}
	}

	private void LateUpdate()
	{
		if (m_targetEntity == null)
		{
			return;
		}
		GameInputArbitrator input = Main.GetInstance().inputHandler;
		bool selected = input != null && input.GetSelected() == m_targetEntity;
		SetPanel(selected ? m_selectedPanel : m_defaultPanel);
	}
}
