/*
 * Queues defenders to appear around a building and spawns them one per physics step once the
 * building is constructed. OnKilled fills the queue from the building's config: from unspawned
 * defenders, from a number of random picks, or from each configured partisan with its own count.
 * FixedUpdate pops from the head of the queue and calls SpawnDefender. SpawnDefender places each
 * new unit at the next of eight rotating offsets and can append a general's retinue to the same
 * queue. FillInfoBarDataList reads the same config and level and count rules to describe these
 * defenders in the info bar.
 */
using System.Collections.Generic;
using UnityEngine;

public class PartisanHelper
{
    private EntityController ec;
    private List<TroopModel> m_defendersToSpawn;
    /// <summary>
    /// Eight unit directions scaled by 0.5: four along the axes, then four diagonals, used in order
    /// so successive spawns spread around the building.
    /// </summary>
    private List<Vector2> m_predefinedOffsets;
    private int m_predefinedOffsetIndex;

    public PartisanHelper(EntityController ec)
    {
        this.ec = ec;
        this.m_defendersToSpawn = new List<TroopModel>();
        this.m_predefinedOffsetIndex = 0;
        this.m_predefinedOffsets = new List<Vector2>();
        float half = 0.5f;
        this.m_predefinedOffsets.Add(new Vector2(half, 0f));
        this.m_predefinedOffsets.Add(new Vector2(-half, 0f));
        this.m_predefinedOffsets.Add(new Vector2(0f, half));
        this.m_predefinedOffsets.Add(new Vector2(0f, -half));
        this.m_predefinedOffsets.Add(new Vector2(half, half));
        this.m_predefinedOffsets.Add(new Vector2(half, -half));
        this.m_predefinedOffsets.Add(new Vector2(-half, -half));
        this.m_predefinedOffsets.Add(new Vector2(-half, half));
    }

    public PartisanHelperConfig Config()
    {
        return this.ec.c.partisanHelperConfig;
    }

    /// <summary>
    /// Clears pending spawns and restarts the offset rotation, so the next defender again uses the
    /// first offset.
    /// </summary>
    public void Reset()
    {
        this.m_defendersToSpawn.Clear();
        this.m_predefinedOffsetIndex = 0;
    }

    public void FixedUpdate()
    {
        // One defender per tick; a queue entry with numTroops 3 spawns over three ticks before it
        // is removed. An entry whose count is already zero or less is dropped without spawning.
        if (this.ec.IsConstructed() && this.m_defendersToSpawn.Count > 0)
        {
            if (this.m_defendersToSpawn[0].numTroops > 0)
            {
                this.SpawnDefender(this.m_defendersToSpawn[0].troopType, this.m_defendersToSpawn[0].level, this.m_defendersToSpawn[0].nation);
            }
            this.m_defendersToSpawn[0].numTroops--;
            if (this.m_defendersToSpawn[0].numTroops < 1)
            {
                this.m_defendersToSpawn.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Only one source is used per call. With useUnspawnedDefenders the entity's stored defenders
    /// are queued as they are. Otherwise, if numRandomDefenders is positive, that many single-troop
    /// entries are drawn at random. Only when it is zero is each configured partisan queued with
    /// its own count. A NULL nation in config means the owner's nation.
    /// </summary>
    public void OnKilled()
    {
        if (!this.Config().useUnspawnedDefenders)
        {
            if (this.Config().numRandomDefenders > 0)
            {
                for (int i = 0; i < this.Config().numRandomDefenders; i++)
                {
                    PartisanConfig randomDefender = this.Config().GetRandomDefender();
                    TagEnum defenderType = this.GetDefenderType(randomDefender);
                    int defenderLevel = this.GetDefenderLevel(randomDefender);
                    TagEnum nation = (randomDefender.nation == TagEnum.NULL) ? this.ec.pm.GetNation() : randomDefender.nation;
                    int numTroops = 1;
                    TroopModel item = new TroopModel(defenderType, defenderLevel, nation, numTroops, 0, -1);
                    this.m_defendersToSpawn.Add(item);
                }
            }
            else
            {
                foreach (PartisanConfig partisanConfig in this.Config().partisans)
                {
                    TagEnum defenderType = this.GetDefenderType(partisanConfig);
                    int defenderLevel = this.GetDefenderLevel(partisanConfig);
                    TagEnum nation = (partisanConfig.nation == TagEnum.NULL) ? this.ec.pm.GetNation() : partisanConfig.nation;
                    int numDefenders = this.GetNumDefenders(partisanConfig);
                    TroopModel item = new TroopModel(defenderType, defenderLevel, nation, numDefenders, 0, -1);
                    this.m_defendersToSpawn.Add(item);
                }
            }
        }
        else
        {
            this.m_defendersToSpawn.AddRange(this.ec.GetUnspawnedDefenders());
        }
    }

    /// <summary>
    /// A positive configured level wins outright. Otherwise the level comes from a per-type source:
    /// the Util helpers when at the peaceful home, the battle manager otherwise. Types with no case
    /// fall back to the owner's level for that troop type.
    /// </summary>
    private int GetDefenderLevel(PartisanConfig partisan)
    {
        if (partisan.level > 0)
        {
            return partisan.level;
        }
        TagEnum defenderType = this.GetDefenderType(partisan);
        switch (defenderType)
        {
        case TagEnum.defender_soldier:
            if (Main.GetInstance().IsAtPeacefulHome())
            {
                return Util.GetHighestGarrisonDefenderLevel();
            }
            return Main.GetInstance().battleMgr.GetHighestGarrisonDefenderLevel();

        case TagEnum.defender_cavalry:
            if (Main.GetInstance().IsAtPeacefulHome())
            {
                return Util.GetHighestForestDefenderLevel();
            }
            return Main.GetInstance().battleMgr.GetForestDefendersLevel();

        case TagEnum.defender_heavytank:
            if (Main.GetInstance().IsAtPeacefulHome())
            {
                return Util.GetHighestHeavyTankDefenderLevel();
            }
            return Main.GetInstance().battleMgr.GetHighestHeavyTankDefenderLevel();

        case TagEnum.defender_merc_industrial_heavytank:
            if (Main.GetInstance().IsAtPeacefulHome())
            {
                return Util.GetHighestMercIndustrialHeavyTankDefenderLevel();
            }
            return Main.GetInstance().battleMgr.GetHighestMercIndustrialHeavyTankDefenderLevel();

        case TagEnum.defender_unique_soldier:
        case TagEnum.defender_unique_archer:
        case TagEnum.defender_unique_cavalry:
            if (Main.GetInstance().IsAtPeacefulHome())
            {
                return Util.GetHighestUniqueUnitDefenderLevel();
            }
            return Main.GetInstance().battleMgr.GetUniqueUnitDefenderLevel();
        }
        return this.ec.pm.GetTroopLevel(defenderType);
    }

    /// <summary>
    /// Creates, places and registers one defender, then records it with the battle manager and,
    /// when logging is on, in the replay log.
    /// </summary>
    private void SpawnDefender(TagEnum troopType, int level, TagEnum nation)
    {
        EntityController entityController = GameObjectFactory.CreateEntityByConfig(troopType, ec.pm);
        Bounds bounds = this.ec.isobody.GetBounds();
        // Expand with a negative amount shrinks the bounds, so each extent loses 0.125 and spawns
        // sit slightly inside the building's edge.
        bounds.Expand(-0.25f);
        Vector2 offset = Vector2.zero;
        if (this.m_predefinedOffsetIndex < this.m_predefinedOffsets.Count)
        {
            offset = this.m_predefinedOffsets[this.m_predefinedOffsetIndex];
        }
        this.m_predefinedOffsetIndex++;
        // The index wraps to 0 after the eighth spawn, so with eight offsets the lookup above is
        // always in range. The ninth defender reuses the first offset.
        if (this.m_predefinedOffsetIndex >= this.m_predefinedOffsets.Count)
        {
            this.m_predefinedOffsetIndex = 0;
        }
        // Offsets are scaled by the shrunken extents. With an x extent of 2 and offset (0.5, 0),
        // the defender appears 1 unit right of the building's position.
        Vector3 position = new Vector3(bounds.extents.x * offset.x, bounds.extents.y * offset.y, 0f) + this.ec.isobody.position;
        entityController.ForcePosition(position);
        entityController.SetLevel(level);
        entityController.OverrideNation(nation);
        // Units already tagged as defenders keep their state; others are switched to defense
        // before joining the simulation.
        if(!entityController.HasTag(TagEnum.defender))
        {
            entityController.SwitchToDefense();
        }
        entityController.SetAttackMode(true);
        entityController.SetCreatingFactory(this.ec);
        Main.GetInstance().AddToSimulation(entityController);
        entityController.SetStartingDamagePercent(this.GetLastStandDamagePercent());
        // A general adds its retinue to the tail of the queue, so those troops spawn on later
        // ticks after anything already queued.
        if (entityController.IsGeneral())
        {
            this.PopulateGeneralDefenders(entityController.entityId);
            Main.GetInstance().battleMgr.RecordGeneralDefenseActivation(entityController);
        }
        Main.GetInstance().battleMgr.RecordDefenderCreation();
        if (Main.GetInstance().ShouldBattleLogData() || Main.GetInstance().ShouldReplayLogData())
        {
            ReplayTester replayTester = Main.GetInstance().replayTester;
            string eventType = "defender_spawned";
            // Log entry joins id, battle id, x and y, separated by spaces.
            string[] logParts = new string[6];
            logParts[0] = entityController.entityId.ToString();
            logParts[1] = " " + entityController.battleId.ToString();
            logParts[2] = " ";
            logParts[3] = entityController.isobody.position.x.ToString();
            logParts[4] = " ";
            logParts[5] = entityController.isobody.position.y.ToString();
            replayTester.RecordReplayCall(eventType, string.Concat(logParts));
        }
    }

    /// <summary>
    /// Adds up to two entries to the list: the names of the configured defenders, and, for
    /// unspawned-defender buildings, their remaining health.
    /// </summary>
    public void FillInfoBarDataList(List<InfoBarData> infoBarDataList)
    {
        string defenderList = string.Empty;
        foreach (PartisanConfig partisan in Config().partisans)
        {
            int numDefenders = GetNumDefenders(partisan);
            // In random mode every configured partisan is listed even with a zero count, since any
            // of them may be picked.
            if (numDefenders > 0 || Config().numRandomDefenders > 0)
            {
                if (!string.IsNullOrEmpty(defenderList))
                {
                    defenderList += "\n";
                }
                TagEnum defenderType = GetDefenderType(partisan);
                int defenderLevel = GetDefenderLevel(partisan);
                TagEnum nation = (partisan.nation == TagEnum.NULL) ? ec.pm.GetNation() : partisan.nation;

                defenderList += TroopConfig.GetDisplayName(defenderType, nation, defenderLevel);
                // The " x N" count is shown only outside random mode, because in random mode the
                // listed counts do not match what spawns.
                if (numDefenders > 0 && Config().numRandomDefenders == 0)
                {
                    defenderList = defenderList + " x " + NumericFormatter.ToDelimitedString(numDefenders);
                }
            }
        }
        if (!string.IsNullOrEmpty(defenderList))
        {
            InfoBarData infoBarData = new InfoBarData();
            string subtitleKey = "action_sub_resistance_defenders";
            // The UN wonder tag is checked first, so it takes precedence over the food mine
            // subtitle.
            if (ec.HasTag(TagEnum.wonder_united_nations))
            {
                subtitleKey = "peacekeeping_force";
            }
            else if (ec.HasTag(TagEnum.food_mine))
            {
                subtitleKey = "action_sub_partisan_defenders";
            }
            infoBarData.subtitle = Main.GetInstance().miscMessagesMgr.GetWithLoc(subtitleKey);
            infoBarData.title = defenderList;
            infoBarData.spriteId = "icon_action_defender_type";
            infoBarDataList.Add(infoBarData);
        }
        // A negative startingDamagePercent hides this entry. For 30 the title shows 70, the health
        // the defenders start with.
        if (Config().useUnspawnedDefenders && GetLastStandDamagePercent() >= 0f)
        {
            InfoBarData lastStandData = new InfoBarData();
            float remainingHealthPercent = 100f - GetLastStandDamagePercent();
            string title = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_percent"), remainingHealthPercent);
            string subtitle = string.Empty;
            string defenderTitle = string.Empty;            
            if (Config().useGeneralDefenderTitle)
            {
                defenderTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("info_window_event_deploy_general");
            }
            else
            {
                defenderTitle = Main.GetInstance().miscMessagesMgr.GetWithLoc("replay_defender");
            }
            subtitle = string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("info_last_stand_title"), defenderTitle);
            lastStandData.subtitle = subtitle;
            lastStandData.title = title;
            lastStandData.spriteId = "statHealth";
            infoBarDataList.Add(lastStandData);
        }
    }

    /// <summary>
    /// A unique-unit placeholder resolves to the owner nation's own unique defender; any other type
    /// is used unchanged.
    /// </summary>
    private TagEnum GetDefenderType(PartisanConfig partisan)
    {
        if (partisan.type == TagEnum.defender_unique_unit)
        {
            return NationConfig.GetUniqueDefender(this.ec.pm.GetNation());
        }
        return partisan.type;
    }

    /// <summary>
    /// A fixed amount or unique-amount table counts only while HasLibraryTechDefenders passes. A
    /// positive fixed amount wins over the table, which is looked up by the resolved defender type.
    /// Otherwise a food mine uses the owner's PARTISAN_DEFENDERS stat, and every other case yields
    /// 0.
    /// </summary>
    private int GetNumDefenders(PartisanConfig partisan)
    {
        if ((partisan.amount > 0 || partisan.uniqueDefenderAmounts.Count > 0) && this.HasLibraryTechDefenders())
        {
            if (partisan.amount > 0)
            {
                return partisan.amount;
            }
            return partisan.uniqueDefenderAmounts[this.GetDefenderType(partisan)].Get(ref PartisanConfig.partisanCoefficients);
        }
        if (ec.HasTag(TagEnum.food_mine))
        {
            return ec.pm.GetTotalStat(TagEnum.PARTISAN_DEFENDERS);
        }
        return 0;
    }

    /// <summary>
    /// With no defenderSource configured the check always passes. Otherwise the owner needs a
    /// positive total for that stat.
    /// </summary>
    private bool HasLibraryTechDefenders()
    {
        if (this.Config().defenderSource != TagEnum.NULL)
        {
            int totalStat = this.ec.pm.GetTotalStat(this.Config().defenderSource);
            return totalStat > 0;
        }
        return true;
    }

    /// <summary>
    /// Does nothing unless the owner has the general defender bonus tech. For each retinue entry,
    /// the upgraded type, amount and level replace the base ones only when the retinue tech is
    /// owned and an upgraded type is set.
    /// </summary>
    private void PopulateGeneralDefenders(TagEnum general)
    {
        if (this.ec.pm.GetTotalStat(TagEnum.TECH_GENERAL_DEFENDER_BONUS) > 0)
        {
            bool hasRetinueTech = this.ec.pm.GetTotalStat(TagEnum.TECH_MACHINEGUN_RETINUE) > 0;
            TagEnum type = TagEnum.NULL;
            int numTroops = 0;
            int level = 1;
            int troopLevel = this.ec.pm.GetTroopLevel(general);
            List<GeneralDefenderData> generalDefenders = TroopConfig.GetGeneralDefenders(general, this.ec.GetNation(), troopLevel);
            foreach (GeneralDefenderData generalDefenderData in generalDefenders)
            {
                if (hasRetinueTech && generalDefenderData.upgradedType != TagEnum.NULL)
                {
                    numTroops = generalDefenderData.upgradedAmount;
                    type = generalDefenderData.upgradedType;
                    level = generalDefenderData.upgradedLevel;
                }
                else
                {
                    numTroops = generalDefenderData.amount;
                    type = generalDefenderData.type;
                    level = generalDefenderData.level;
                }
                this.m_defendersToSpawn.Add(new TroopModel(type, level, this.ec.GetNation(), numTroops, 0, -1));
            }
        }
    }

    private float GetLastStandDamagePercent()
    {
        return this.Config().startingDamagePercent;
    }
}
