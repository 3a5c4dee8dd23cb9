/*
 * Starts and ends a level. StartLevel runs on Start and when its message arrives. It loads the
 * current level's descriptor, hands it to the item factory, collector, turn counter and grid,
 * applies before-level boosts and broadcasts LevelStarted. FinishLevel runs the Finishing
 * coroutine, which pays crystals on a win or records a death and shows the retry menu, then logs
 * the result, unlocks the next level and clears the dry-run flag. TurnOut offers to buy turns
 * outside bot mode.
 */
using System;
using System.Collections;
using UnityEngine;

using Boosts;

public class LevelManager : MonoBehaviour
{
    private GridState gridManager;
    private ItemFactory itemFactory;
    private Collector collector;
	private TurnCounter turnCounter;
	private GridLoop loop;

    public LevelDescriptor descriptor { get { return _descriptor; } }
	public bool targetReached { get { return collector.completed; }}

    [SerializeField]
    private LevelDescriptor _descriptor;

    void Awake()
    {
        gridManager = GlobalCacheFinder.FindObjectOfType<GridState>();
        itemFactory = GlobalCacheFinder.FindObjectOfType<ItemFactory>();
        collector = GlobalCacheFinder.FindObjectOfType<Collector>();
        turnCounter = GlobalCacheFinder.FindObjectOfType<TurnCounter>();
		loop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
        // The subscribed names match the FinishLevel, StartLevel and TurnOut methods of this
        // class.
        Broadcaster.Subscribe(gameObject, "FinishLevel","StartLevel","TurnOut");
    }
    // Use this for initialization
    void Start()
    {
        StartLevel();
    }

    void StartLevel()
    {
        // Stops a Finishing coroutine left over from the previous attempt, so it cannot keep
        // running into the new level.
        StopAllCoroutines();
        this._descriptor = LevelDescriptor.Get(UserPrefs.currentLevelId);
		BuyTurns.boughtTurns = false;

        itemFactory.spawn = descriptor.spawn;
        collector.descriptor = descriptor;
        turnCounter.turns = descriptor.turns;
        gridManager.descriptor = descriptor;

		TutorialService.Init(descriptor);

		// Boosts run after the turns are set from the descriptor, so the +5 adds to the level's
		// count and is not overwritten.
		startBoosts();

        Broadcaster.Broadcast("LevelStarted");

		new Net.OpLogConnector.LevelOpLog("START", 0, null, null).Save(true, true);
    }

	void TurnOut()
	{
		if (AbstractItem.botMode)
			return;
		UIManager.UI<BuyTurns>().Show();
	}

	void startBoosts()
	{
		var turnBoost = new BoostPrefs(BoostType.PLUS5);
		// A boost applies when it is infinite, or when stock remains and it was activated. The
		// flag is cleared, so a counted boost must be activated again before the next start.
		if(turnBoost.isInfinite || (turnBoost.count > 0 && turnBoost.actived))
		{
			turnBoost.actived = false;
			turnBoost.DecCount("BEFORE_LVL");
			this.turnCounter.turns += 5;
		}
		DropStartBoostItems(BoostType.BOMB, ItemType.BOMB, ItemType.BOMB);
		DropStartBoostItems(BoostType.BALL3, ItemType.THREE_BALL);
		DropStartBoostItems(BoostType.BOMB_FLAPPER, ItemType.BOMB, ItemType.CROSS);
		DropStartBoostItems(BoostType.COLOR, ItemType.FLYER);
		DropStartBoostItems(BoostType.KITE2, ItemType.FLAPPER, ItemType.FLAPPER);
	}

	/// <summary>
	/// Uses the same rule as the turn boost, but pushes each listed type into the grid (BOMB twice
	/// for the bomb boost) before one use is charged.
	/// </summary>
	void DropStartBoostItems(BoostType boostType, params ItemType[] itmTypes)
	{
		var boost1 = new BoostPrefs(boostType);
		if (boost1.isInfinite || (boost1.count > 0 && boost1.actived))
		{
			boost1.actived = false;
			foreach(var itmType in itmTypes)
			{
				gridManager.PushItem(itmType);
			}
			boost1.DecCount("BEFORE_LVL");
		}
	}

    public void  FinishLevel()
    {
        StopAllCoroutines();
        StartCoroutine(Finishing());
    }

    public IEnumerator Finishing()
    {
		// A dry run counts as a loss here. On a real win the coroutine waits until the loop
		// reaches STOPPED, and only then does the coin count become crystals.
		if (targetReached && !UserPrefs.dryRun)
		{
			yield return new WaitUntil(() => loop.state == GridLoop.LoopState.STOPPED);
			var bonus = GlobalCacheFinder.FindObjectOfType<CoinCollector>();
			UserPrefs.IncCrystals((uint)bonus.CoinCount, "LEVEL_REWARD", UserPrefs.currentLevelId.levelNumber.ToString());
        }
        else
        {
			HealthPrefs.death();
            UIManager.UI<MenuRetry>().Show();
        }


		var gl = GlobalCacheFinder.FindObjectOfType<GameLog>();

		if(targetReached && !UserPrefs.dryRun)
		{
			new Net.OpLogConnector.LevelOpLog("COMPLETE", gl.duration, gl.currentLog, GameLog.FpsStat).Save(true, true);
		}
		else
		{
			new Net.OpLogConnector.LevelOpLog("FAIL", gl.duration, gl.currentLog, GameLog.FpsStat).Save(true, true);
		}
		// Unlike the checks around it, this ignores dryRun: only a missed target stores the
		// session id.
		if (!targetReached)
		{
			UserPrefs.looseSessionId = Net.OpLogConnector.sid;
		}

		if (targetReached && !UserPrefs.dryRun)
		{
			// Only a win on the furthest unlocked level raises lastLevel and reports WinLevel;
			// replaying an earlier level reports FailLevel.
			if(UserPrefs.lastLevel == UserPrefs.currentLevelId.levelNumber)
			{
				UserPrefs.lastLevel = UserPrefs.currentLevelId.levelNumber + 1;
				BoostPrefs.LastLevelChanged();
				global::RateApp.WinLevel();
			}
			else
			{
				global::RateApp.FailLevel();
			}
		}
		else
		{
			global::RateApp.FailLevel();
		}

		// dryRun is cleared only after all three outcome checks above have read it.
		UserPrefs.dryRun = false;
        StopAllCoroutines();
        TutorialService.Fin();
    }
}
