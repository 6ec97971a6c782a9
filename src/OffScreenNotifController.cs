using UnityEngine;

/// <summary>
/// The marker of one registered entity. It lives in the default bounds panel, and in the
/// selected bounds panel while its entity is the selected one. Its icon shows only while the
/// entity is off screen, at the edge of the panel's bounds on the line from the screen centre
/// toward the entity.
/// </summary>
public class OffScreenNotifController : MonoBehaviour
{
	public GameObject icon;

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
		UIPanel panel = selected ? m_selectedPanel : m_defaultPanel;
		SetPanel(panel);
		// The entity's offset from the screen centre in the panel's units, and the factor that
		// brings it onto the bounds' edge (infinite along an axis with no offset).
		Vector3 viewport = Camera.main.WorldToViewportPoint(m_target.transform.position);
		Vector2 size = panel.GetViewSize();
		Vector2 offset = new Vector2((viewport.x - 0.5f) * size.x, (viewport.y - 0.5f) * size.y);
		float toEdge = Mathf.Min(size.x * 0.5f / Mathf.Abs(offset.x), size.y * 0.5f / Mathf.Abs(offset.y));
		icon.SetActive(toEdge < 1f);
		if (toEdge < 1f)
		{
			transform.localPosition = offset * toEdge;
		}
	}
}
