using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the guided tutorial "rails": a rail is a list of steps from the config; a step waits for
/// its event ("went_home", "summon:&lt;troop&gt;") and then the next one starts. A rail started to
/// persist is written to the player's attributes, so LoadObject resumes it.
/// </summary>
public class RailsMgr : MonoBehaviour
{
	/// <summary>
	/// &lt;step tags until persist/&gt;: tags is a comma list, until the event that ends the step.
	/// </summary>
	public class Step
	{
		public List<TagEnum> tags = new List<TagEnum>();
		public string until;
		public bool persist;

		public Step(BXmlNode node)
		{
			foreach (string tag in EntityConfig.ReadString(node, "tags", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				tags.Add(Tag.GetTagFromString(tag.Trim()));
			}
			until = EntityConfig.ReadString(node, "until", string.Empty);
			persist = EntityConfig.ReadBool(node, "persist");
		}

		public bool HasTags(params TagEnum[] wanted)
		{
			foreach (TagEnum tag in wanted)
			{
				if (!tags.Contains(tag))
				{
					return false;
				}
			}
			return true;
		}
	}

	private const string RAIL_KEY = "RAIL";
	private const string STEP_KEY = "RAIL_STEP";
	private const string ALLIANCE_RAIL = "alliance";

	/// <summary>
	/// Rails during which the soft download prompts may still show (config rails with softPrompt).
	/// </summary>
	public static List<string> SoftPromptWhiteList = new List<string>();

	public static RailsMgr Instance { get; private set; }

	public string RailId { get; private set; }

	public bool persistenceEnabledThisStep;

	private List<Step> m_steps;
	private int m_stepIndex;
	private bool m_persist;

	private void Awake()
	{
		Instance = this;
	}

	public bool IsEnabled()
	{
		return RailId != null;
	}

	public Step CurrentStep()
	{
		return IsEnabled() && m_stepIndex < m_steps.Count ? m_steps[m_stepIndex] : null;
	}

	/// <summary>
	/// Starts a configured rail from its first step; an unknown rail id starts nothing.
	/// </summary>
	public void Go(string railId, bool persist)
	{
		List<Step> steps;
		if (!Main.gameConfig.rails.TryGetValue(railId, out steps) || steps.Count == 0)
		{
			DBG.Log("[Rails] No rail named " + railId, DBG.LogSeverity.WARN);
			return;
		}
		RailId = railId;
		m_steps = steps;
		m_persist = persist;
		EnterStep(0);
	}

	private void EnterStep(int index)
	{
		m_stepIndex = index;
		if (m_stepIndex >= m_steps.Count)
		{
			Finish();
			return;
		}
		persistenceEnabledThisStep = m_steps[m_stepIndex].persist;
		if (m_persist)
		{
			PlayerModel.Attributes attribs = Main.GetInstance().pm.attribs;
			attribs.attribs[RAIL_KEY] = RailId;
			attribs.attribs[STEP_KEY] = m_stepIndex.ToString();
		}
	}

	private void Finish()
	{
		if (m_persist)
		{
			Main.GetInstance().pm.attribs.attribs.Remove(RAIL_KEY);
			Main.GetInstance().pm.attribs.attribs.Remove(STEP_KEY);
		}
		Reset();
	}

	private void OnEvent(string railEvent)
	{
		Step step = CurrentStep();
		if (step != null && step.until == railEvent)
		{
			EnterStep(m_stepIndex + 1);
		}
	}

	public void OnPlayerWentHome()
	{
		OnEvent("went_home");
	}

	public void OnSummonTroops(TagEnum troop, int count)
	{
		OnEvent("summon:" + Tag.GetStringFromTag(troop));
	}

	/// <summary>
	/// Starts the alliance rail for a player in no alliance while no other rail runs.
	/// </summary>
	public void TryAllianceFTUE()
	{
		if (!IsEnabled() && Main.GetInstance().pm.GetClanId2() == -1)
		{
			Go(ALLIANCE_RAIL, true);
		}
	}

	/// <summary>
	/// Resumes the rail saved in the player's attributes, at the saved step.
	/// </summary>
	public void LoadObject()
	{
		Dictionary<string, string> attribs = Main.GetInstance().pm.attribs.attribs;
		string railId;
		string step;
		List<Step> steps;
		if (attribs.TryGetValue(RAIL_KEY, out railId) && Main.gameConfig.rails.TryGetValue(railId, out steps) && attribs.TryGetValue(STEP_KEY, out step))
		{
			RailId = railId;
			m_steps = steps;
			m_persist = true;
			EnterStep(int.Parse(step));
		}
	}

	public void Reset()
	{
		RailId = null;
		m_steps = null;
		m_stepIndex = 0;
		m_persist = false;
		persistenceEnabledThisStep = false;
	}
}
