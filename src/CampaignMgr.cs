using System;
using System.Collections.Generic;

/// <summary>
/// The single-player campaign the player is on (1 for the first era's), and the timed
/// capture-the-world event that runs beside it.
/// </summary>
public class CampaignMgr
{
	/// <summary>
	/// The capture-the-world event: running until its end time, then over.
	/// </summary>
	public class CTWEventMgr
	{
		public double endTime;
		public bool running;

		public void FixedUpdate()
		{
			if (running && Main.getUnwarpedTime() >= endTime)
			{
				running = false;
			}
		}
	}

	private int m_currentCampaign = 1;
	private CTWEventMgr m_ctwEventMgr = new CTWEventMgr();

	public CTWEventMgr GetCTWEventMgr()
	{
		return m_ctwEventMgr;
	}

	public void SetCampaign(int campaign)
	{
		m_currentCampaign = campaign;
	}

	public void ResetCampaigns()
	{
		m_currentCampaign = 1;
	}

	public void Reset()
	{
		ResetCampaigns();
		m_ctwEventMgr = new CTWEventMgr();
	}

	public Dictionary<string, object> GetSaveObject()
	{
		return new Dictionary<string, object>
		{
			["campaign"] = m_currentCampaign,
			["ctwEnd"] = m_ctwEventMgr.endTime,
			["ctwRunning"] = m_ctwEventMgr.running
		};
	}

	/// <summary>
	/// Null data (nothing saved yet) keeps the current state.
	/// </summary>
	public void LoadObject(object obj)
	{
		Dictionary<string, object> data = obj as Dictionary<string, object>;
		if (data == null)
		{
			return;
		}
		if (data.ContainsKey("campaign"))
		{
			m_currentCampaign = Convert.ToInt32(data["campaign"]);
		}
		if (data.ContainsKey("ctwEnd"))
		{
			m_ctwEventMgr.endTime = Convert.ToDouble(data["ctwEnd"]);
			m_ctwEventMgr.running = Convert.ToBoolean(data["ctwRunning"]);
		}
	}
}
