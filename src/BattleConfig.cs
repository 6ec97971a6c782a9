using System.Collections.Generic;

/// <summary>
/// How a battle, visit or replay is set up; Main fills it and BattleMgr.Start runs it. BattleMgr
/// fills defenderModel (and serverModelData for a server player) when it builds the defender.
/// </summary>
public class BattleConfig
{
	public Main.GamePlayState gameState;
	public PlayerID playerId;
	public PlayerModel attackerModel;
	public PlayerModel defenderModel;
	public Dictionary<string, object> serverModelData;
	public string localMapLoadId;
	public Replay replay;
	public ChallengeMessage challengeMessage;
	public int baseLayout;
	public int startingRandomSeed;
	public int[] rating_deltas;
	public int loss_rating_delta;
	public string ftue;
	public bool gatherHomeTroops;
	public bool saveReplay;
	public bool timedDecision;
	public bool isAttackingRealPerson;
	public bool isFakeMultiplayerAttack;
	public bool isSinglePlayerAttack;
	public bool isCTWEvent;
	public bool isVisiting;
	public bool isWorldWar;
	public bool isRevenge;
	public bool isReplay;
}
