/*
 * Runs a camp that, once a cooldown from m_spawnStartTime has passed, offers a pick the player
 * collects to spawn a configured number of ninja troops into a troop factory with room. While at
 * the peaceful home, FixedUpdate calls ProcessHireTroop to show the pick with an enabled or
 * disabled background. CollectHireTroop spawns the troops, hides the pick and, on success,
 * restarts the cooldown and saves. m_overlay comes from InitOnceOnCreateNew and must be set before
 * Select, Update or Unselect. The start time is saved and loaded as an invariant-culture string.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class NinjaCampHelper
{
	public static FuzzingCoefficients ninjaCoefficients = new FuzzingCoefficients () {
														random = FAKE_RANDOM,
														xor1 = CAMP_XOR1,
														xor2 = CAMP_XOR2
													   };

	private const int FAKE_RANDOM = 123456789;
	private const uint CAMP_XOR1 = 0xBDBA2C37; 	// python -c "import random; print random.randint(0,0xFFFFFFFF)" 
	private const uint CAMP_XOR2 = 0x1CA0F3E6; 	// python -c "import random; print random.randint(0,0xFFFFFFFF)" 

	private EntityController ec = null;
	/// <summary>
	/// Game time the current cooldown started; Reset and a successful collect set it to now.
	/// </summary>
	private double m_spawnStartTime = 0;
	private Overlay m_overlay;
	private GuitarPickController m_guitarPick;
	/// <summary>
	/// When set, the pick stays hidden while there's no room, and is shown again once room appears.
	/// </summary>
	private bool m_hideDisabledPick;
	
	public NinjaCampHelper(EntityController ec)
	{
		this.ec = ec;
		this.m_spawnStartTime = 0;
	}

	public void Reset()
	{
		m_hideDisabledPick = false;
		m_spawnStartTime = Main.getTime();
	}

	public NinjaCampHelperConfig Config(){
		return ec.c.ninjaCampHelperConfig;
	}

	public void Select()
	{
		// The cooldown bar only appears if the camp is selected during its cooldown.
		if (OnCooldown())
		{
			m_overlay.SetProgressBarActive(true, TagEnum.progress_bar_cooldown);
			m_overlay.SetProgressBarIcon("Time_194", "isSpriteSmall");
		}
	}
	
	private bool OnCooldown()
	{
		return Main.getTime() < (m_spawnStartTime + Config().duration);
	}
	
	private void UpdateCooldownBar()
	{
		double gameTime = Main.getTime();
		// The slider value is elapsed capped at duration over duration, for example 30 of 120
		// gives 0.25.
		double elapsed = gameTime - m_spawnStartTime;
		double duration = Config().duration;
		
		m_overlay.UpdateProgressBarSlider((float)(Mathf.Min((float)elapsed, (float)duration) / duration));
		// Remaining time is duration minus elapsed, rounded; for example 120 minus 30 shows 90
		// seconds.
		m_overlay.UpdateProgressBarText (UIMarkup.GetTimeString(Mathf.Round((float)(duration - elapsed)), false));
	}
	
	public void Unselect()
	{
		// Hidden whether or not the cooldown ran out while the camp was selected.
		m_overlay.SetProgressBarActive(false, TagEnum.progress_bar_cooldown);
	}

	public void FixedUpdate()
	{
		if (Main.GetInstance().IsAtPeacefulHome())
		{	
			ProcessHireTroop();
		}
	}

	public void EnsureGuitarPick()
	{
		if (m_guitarPick == null)
		{
			m_guitarPick = Util.AttachGuitarpickToGameObject(ec, GuitarPick.Icon.Event_Ninja_Camp);
		}
	}
	
	public void Update()
	{
		UpdateCooldownBar();
	}
	
	public void OnAddedToSimulation()
	{
		EnsureGuitarPick();
		
		if (Util.GetCurrentWorldTownHall() != null)
		{
			Util.GetCurrentWorldTownHall().CheckTownHallConnections(true);
		}
		
		if (!Main.GetInstance().IsAtPeacefulHome() && m_guitarPick && m_guitarPick.gameObject.activeSelf)
		{
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
	}
	
	public void OnRemovedFromSimulation()
	{
		if (Util.GetCurrentWorldTownHall() != null)
		{
			Util.GetCurrentWorldTownHall().CheckTownHallConnections(true);
		}
		m_guitarPick = null;
	}
	
	/// <summary>
	/// Does nothing until the pick exists and the cooldown is over. Room counts only when a factory
	/// is found and HasSpaceToSpawn agrees.
	/// </summary>
	public void ProcessHireTroop()
	{	
		if (m_guitarPick != null)
		{
			if (!OnCooldown())
			{
				bool hasSpaceForNinja = false;
				
				EntityController tf = GetOpenTroopFactory(TagEnum.event_ninja);

				if (tf != null)
				{
					if (HasSpaceToSpawn(tf))
					{
						hasSpaceForNinja = true;
					}
				}
				else
				{
					hasSpaceForNinja = false;
				}

				//if the buttons is still not hidden
				if (!m_hideDisabledPick)
				{
					EnsureGuitarPick();
					
					Util.EnableGameObject(m_guitarPick.gameObject);
					
					if (hasSpaceForNinja)
					{
						m_guitarPick.ShowEnabledBackground();
					}
					else
					{
						m_guitarPick.ShowDisabledBackground();
					}
				}
				//if the button is not shown
				else
				{
					// Clearing the flag lets the next tick show the pick again.
					if (hasSpaceForNinja)
					{
						m_hideDisabledPick = false;
					}
					else if (m_guitarPick != null)
					{
						Util.DisableGameObject(m_guitarPick.gameObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first factory with at least one free slot. If every factory is full, it returns
	/// the last one visited, and null only when there are no factories. Example: A at 5 of 5, B at
	/// 3 of 5 gives B.
	/// </summary>
	private EntityController GetOpenTroopFactory(TagEnum troopType)
	{
		IList<EntityController> troops = Main.GetInstance().tagQuery.Get(TagEnum.troop_factory);
		EntityController foundFactory = null;
		
		foreach (EntityController tf in troops)
		{
			foundFactory = tf;

			if (foundFactory.GetTroopCapacity() >= foundFactory.GetTroopCount() + 1)
			{
				break;
			}
		}
		
		return foundFactory;
	}
	
	public void CollectHireTroop()
	{
		string resultTroopString = "";
		bool success = false;
		EntityController factory = GetOpenTroopFactory(TagEnum.event_ninja);
		
		if (factory != null)
		{  
			if (!HasSpaceToSpawn(factory))
			{
				// The number in the error is amount times the queue cost, for example 3 ninjas at
				// cost 2 gives 6.
				resultTroopString = string.Format(UIMarkup.errorColor + Main.GetInstance().miscMessagesMgr.GetWithLoc("event_troop_cap_error") + UIMarkup.endMarkup, Config().amount * TroopConfig.GetQueueCost(TagEnum.event_ninja, ec.pm.GetTroopLevel(TagEnum.event_ninja)));
				GlobalMessage.Add(resultTroopString);
			}
			else
			{
				for (int i = 0; i < Config().amount; i++)
				{
					// Troops appear at a ninja camp entity when one exists, otherwise at the
					// emissary spawn point.
					EntityController spawnPoint = Main.GetInstance().tagQuery.GetOne(TagEnum.event_ninja_camp);
					if (spawnPoint == null)
					{
						//Fall back to the emissary spawn point
						spawnPoint = Main.GetInstance().tagQuery.GetOne(TagEnum.emissary_spawn_point);
					}
					Util.AddTroopToSimulation(factory, TagEnum.event_ninja, TroopCampHelper.MethodToFormation.MOVE, true, spawnPoint);
					Main.GetInstance().UpdateEntity(factory, null);
				}
				
				resultTroopString = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc ("wonder_received_bonus"), Config().amount, EntityConfig.Get (TagEnum.event_ninja).GetDisplayName());
				ec.AddBubbleText(resultTroopString);
				success = true;
			}
		}
		
		// The pick is hidden even when nothing spawned; without success the cooldown stays over,
		// so ProcessHireTroop can show it again.
		if (m_guitarPick != null)
		{	
			Util.DisableGameObject(m_guitarPick.gameObject);
		}
		
		if (success)
		{
			m_spawnStartTime = Main.getTime();
			
			Main.GetInstance().UpdateEntity(ec, null);
			Main.GetInstance().SavePlayerState();
		}
	}
	
	/// <summary>
	/// Adds the troops queued at every entity sharing the factory's id to the live population for
	/// its cap stat, then checks whether the ninja cost still fits. Example: 4 queued, 20 live,
	/// cost 6 and capacity 30 gives 30 ≤ 30, so true.
	/// </summary>
	private bool HasSpaceToSpawn(EntityController factory)
	{
		IList<EntityController> campsiteList = Main.GetInstance().tagQuery.Get(factory.entityId);
		
		int totalEnqueuePopulation = 0;
		foreach (EntityController campsite in campsiteList) {
			totalEnqueuePopulation += campsite.GetEnqueuedTroopPopulation();
		}
		int totalTroopPop = totalEnqueuePopulation + Main.GetInstance().troopMgr.GetTotalTroopPopulation(factory.CapStat());
		int ninjaCost = Config().amount * TroopConfig.GetQueueCost(TagEnum.event_ninja, ec.pm.GetTroopLevel(TagEnum.event_ninja));
		
		//if adding the troops does not exceed the capacity
		if (totalTroopPop + ninjaCost <= Main.GetInstance().troopMgr.GetTroopCapacity(factory.CapStat()))
			return true;
		
		return false;
	}
	
	public bool CanHarvest()
	{
		// Unity's bool test on the pick also counts a destroyed pick as absent.
		if (m_guitarPick && m_guitarPick.gameObject.activeSelf)
			return true;
		
		return false;
	}
	
	public bool ShouldHarvestOnTap()
	{
		if (m_guitarPick && m_guitarPick.gameObject.activeSelf)
			return true;
		
		return false;
	}

	public void InitOnceOnCreateNew()
	{
		m_overlay = ec.GetOverlayComponent();
	}

	public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
	{
		InfoBarData infoBarData = new InfoBarData();
		infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(Config().description);
		infoBarData.title = UIMarkup.GetTimeString (Config().duration, false);
		infoBarData.spriteId = "icon_action_duration";
		infoBarDataList.Add (infoBarData);
	}
	
	public object GetSaveObject()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		// The start time is saved as a string in the invariant culture, so it reads back the same
		// whatever the device's decimal separator.
		dict["m_spawnStartTime"] = m_spawnStartTime.ToString(CultureInfo.InvariantCulture);
		
		return dict;
	}
	
	public void LoadObject(object obj)
	{
		Dictionary<string, object> dict = obj as Dictionary<string, object>;
		
		// A missing key leaves the current start time unchanged.
		if (dict.ContainsKey("m_spawnStartTime"))
			m_spawnStartTime = double.Parse((string)dict["m_spawnStartTime"], CultureInfo.InvariantCulture);
	}
}
