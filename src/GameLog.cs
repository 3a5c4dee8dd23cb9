/*
 * Records a level's events as comma-terminated letter codes and buckets FPS samples. It also
 * stores the log and elapsed duration in ExtPlayerPrefs, so a level that was left unfinished can
 * be reported later. The broadcast LevelStarted resets everything and starts two coroutines. One
 * samples FPS and updates duration. The other saves once a frame later, then again after the grid
 * has stayed idle for three seconds mid-level. CheckAndSend sends a SKIP record whenever the
 * stored duration is positive, then zeroes it. OnApplicationPause also saves.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System.Linq;
using LogsConnector = Net.OpLogConnector;

class GameLog : MonoBehaviour {

	public const char DELIMITER = ',';
	private const string GAME_LOG_PREFS = "gamelog.log";
	private const string DURATION_PREFS = "gamelog.duration";
	private const string SCORE_PREFS = "gamelog.score";

	private GridLoop gridLoop;
	public int duration;

	private float startedTime;

	/// <summary>
	/// Share of FPS samples per bucket; sums to 1. With no samples every entry comes out 0.
	/// </summary>
	public static float[] FpsStat {
		// Example: counts {0,2,0,0,6,0} sum to 8, giving 0.25 in bucket 1 and 0.75 in bucket 4.
		get {
			var sum = fpsStat.Sum();
			return fpsStat.Select(i => (float)i / Mathf.Max(sum, 1)).ToArray(); 
		}
	}
	public static void CheckAndSend() {

		// A positive stored duration means LevelStarted ran and nothing has called CleanPrefs
		// since.
		if (durationPrefs > 0) {
			new LogsConnector.LevelOpLog("SKIP", durationPrefs, logPref, FpsStat).Save(true, true);
			CleanPrefs();
		}

	}

	private StringBuilder log = new StringBuilder();
	public string currentLog {
		get {
			return log.ToString();
		}
	}



	private static string logPref {
		get {
			return ExtPlayerPrefs.GetString(GAME_LOG_PREFS, string.Empty);
		}
		set { 
			ExtPlayerPrefs.SetString(GAME_LOG_PREFS, value, true);
		}
	}

	private static int durationPrefs {
		get {
			return ExtPlayerPrefs.GetInt(DURATION_PREFS, 0);
		}
		set { 
			ExtPlayerPrefs.SetInt(DURATION_PREFS, value);
		}
	}

	/// <summary>
	/// The uint is kept through an int cast, so values above int.MaxValue are stored as negative
	/// ints and read back unchanged.
	/// </summary>
	private static uint scorePrefs {
		get {
			return (uint)ExtPlayerPrefs.GetInt(SCORE_PREFS, 0);
		}
		set { 
			ExtPlayerPrefs.SetInt(SCORE_PREFS, (int)value);
		}
	}

	/// <summary>
	/// Six buckets, each covering 10 FPS of the 0 to 60 range.
	/// </summary>
	private static int[] fpsStat = new int[6];

	public static void CleanPrefs() {
		durationPrefs = 0;
	}

	void Awake() {
		gridLoop = GlobalCacheFinder.FindObjectOfType<GridLoop>();
		Broadcaster.Subscribe(gameObject, new[] { "ItemCollected", "LevelStarted", "ComboCollected" });
	}

	IEnumerator IncCounter() {
		var fps = GlobalCacheFinder.FindObjectOfType<HUDFPS>();
		while (true) {
			yield return new WaitForSeconds(fps.frequency);
			// Example: 45 FPS gives floor(45*6/60)=4. 75 FPS gives 7, clamped to 5. Negative
			// readings clamp to 0.
			var p = Mathf.Clamp(Mathf.FloorToInt(fps.fps * fpsStat.Length / 60f), 0, fpsStat.Length - 1);
			fpsStat[p]++;
			duration = Mathf.RoundToInt(Time.time - startedTime);
		}
	}

	void LevelStarted() {
		// Setting Capacity to 0 after clearing also drops the previous level's buffer.
		log.Length = 0;
		log.Capacity = 0;
		startedTime = Time.time;
		// Marking the level in progress and flushing at once lets a later CheckAndSend report it,
		// even if the game is killed before any sample.
		durationPrefs = 1;
		duration = 1;
		ExtPlayerPrefs.Save();
		scorePrefs = 0;
		for (int i = 0; i < fpsStat.Length; i++) {
			fpsStat[i] = 0;
		}
		// Prevents a previous level's sampler or saver from running alongside the new ones.
		StopAllCoroutines();
		StartCoroutine(WaitAndSaveLog());
		StartCoroutine(IncCounter());
	}

	IEnumerator WaitAndSaveLog() {
		var turnCounter = GlobalCacheFinder.FindObjectOfType<TurnCounter>();
		// A frame later, after the START record (its save clears the prefs) is made.
		yield return null;
		Save();
		// Waits until the loop is in WAIT_CMD or INIT, the level's turn limit exceeds
		// turnCounter.turns by more than 5, and turnCounter.turns is positive.
		yield return new WaitUntil(
			() =>
				(gridLoop.state == GridLoop.LoopState.WAIT_CMD || gridLoop.state == GridLoop.LoopState.INIT) &&
				 GlobalCacheFinder.FindObjectOfType<LevelManager>().descriptor.turns - turnCounter.turns > 5 &&
				 turnCounter.turns > 0);

		// Needs three consecutive one-second checks in WAIT_CMD or INIT. Any other state sets i to
		// -1, which the loop increment turns back to 0, so the count restarts.
		for (int i = 0; i < 3; i++) {
			yield return new WaitForSeconds(1);
			if (gridLoop.state != GridLoop.LoopState.WAIT_CMD && gridLoop.state != GridLoop.LoopState.INIT) {
				i = -1;
			}
		}
		Save();
		// This also stops IncCounter, so duration and the FPS buckets stop changing after this
		// second save.
		StopAllCoroutines();
	}

	void OnApplicationPause(bool pause) {
		Save();
		ExtPlayerPrefs.Save();
	}

	void Save() {
		logPref = currentLog;
		scorePrefs = 0;
		durationPrefs = duration;
	}

	void ItemCollected(ItemType item) {
		log.Append("C" + (char)item + DELIMITER);
	}

	void ComboCollected(AbstractItem[] items) {
		log.Append("O" + (char)items[0].type + (char)items[1].type + DELIMITER);
	}

	public void Fall() {
		log.Append("F" + DELIMITER);
	}

	public void Win() {
		log.Append("W" + DELIMITER);
	}

	public void Move() {
		log.Append("M" + DELIMITER);
	}

	public void BoostUsed(Boosts.BoostType type) {
		// The boost is written by its enum name, not as a single character like the other codes.
		log.Append("B" + type + DELIMITER);
	}

	public void BoostProduced(ItemType type) {
		log.Append("P" + (char)type + DELIMITER);
	}

	public void LogPowerUp(uint cnt, int num) {
		// Writes two fields, for example cnt 3 and num 2 give "R3,N2,".
		log.Append("R" + cnt + ",N" + num + ",");
	}
}
