/*
 * End-of-level bonus run, started by GridLoop once the level target is reached. Coins fly from the
 * turns text to the coin counter, which gains one per landing, and boosters fire while
 * ConstantFall keeps items dropping. GridLoop.MatchAndFall then settles the board. activated tells
 * GridLoop to skip bonus production meanwhile, and a LevelStarted broadcast resets it along with
 * showPanel.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public partial class HeroMode : GridAction {
		/// <summary>
		/// Moves a transform from its Init position to a target as t rises by the frame time,
		/// easing with Tween.QuadInOut, so a flight lasts about one second.
		/// </summary>
		private class CoinTrajectory
		{
				public Transform transform {
					get;
					private set;
				}
				public bool started {
					get;
					private set;
				}
				public bool finished{ 
					get {
							return t >= 1f;
					}
				}

				public System.Action onFinish;

				private Vector3 from;
				private Vector3 to;
				private float t;
				
				public void Init(Transform transform, Vector3 to)
				{
						this.transform = transform;
						this.from = transform.position;
						this.to = to;
						this.started = true;
						this.t = 0f;
				}

				public void Step(float dt)
				{
						// Does nothing before Init or once finished, so a finished coin stepped
						// again cannot call onFinish twice.
						if(!started || t >= 1f) return;
						t += dt;
						// Clamping lets the final step land exactly on the target even when t
						// overshoots 1.
						transform.position = Vector3.Lerp(from, to, Tween.QuadInOut(Mathf.Clamp01(t)));
						// The coin object is destroyed only when onFinish is set.
						if(t >= 1f && onFinish != null)
						{
							onFinish();
							GameObject.Destroy(transform.gameObject);
						}
				}
		}

		private const int MAX_COUNT_PART = 1;
		/// <summary>
		/// Largest number of boosters created and fired together in one batch.
		/// </summary>
		private const int DETONATE_COUNT = 3;
		public GameObject effectPrefab;
		public GameObject coinPrefab;
		/// <summary>
		/// Only pieces of these types can be turned into boosters.
		/// </summary>
		static readonly ItemType[] heroModeSpawnItem = new[] {
				ItemType.BASE1,
				ItemType.BASE2,
				ItemType.BASE3,
				ItemType.BASE4,
				ItemType.BASE5,
				ItemType.BASE6
		};
		
		TurnCounter turnCounter;
		CharacterInLevel charInLvl;
		ItemFactory itemFactory;
		bool showPanel;
		GridLoop loop;

		public bool activated {
				get;
				private set;
		}

		static int hashMeowTimeShow = Animator.StringToHash("MeowTimeShow");
		static int hashMeowTimeHide = Animator.StringToHash("MeowTimeHide");
		static int hashVictory = Animator.StringToHash("Victory");
		static int hashVictoryUI = Animator.StringToHash("VictoryUI");
		Color colorWeight;
		protected override void Awake () {
				base.Awake ();
				colorWeight = new Color(0.9f, 0.5f, 1f, 1f);
				turnCounter = GlobalCacheFinder.FindObjectOfType <TurnCounter> ();
				charInLvl = GlobalCacheFinder.FindObjectOfType <CharacterInLevel> ();
				itemFactory = GlobalCacheFinder.FindObjectOfType <ItemFactory> ();
				loop = GlobalCacheFinder.FindObjectOfType <GridLoop> ();	
				// Registers this object for the LevelStarted broadcast handled below.
				Broadcaster.Subscribe(gameObject, "LevelStarted");
		}

		void LevelStarted()
		{
				showPanel = false;
				activated = false;
		}
	/// <summary>
	/// Steps every coin by the same frame time each frame until all have finished; an empty array
	/// still costs one frame.
	/// </summary>
	IEnumerator ProcessCoinTrajectories(CoinTrajectory[] coins)
	{
		bool allFinished;
		do {
			allFinished = true;
			foreach(var coin in coins)
			{
				coin.Step(Time.deltaTime);
				allFinished = allFinished && coin.finished;
			}
			yield return null;
		} while (!allFinished);
	}

		void CoinForBoosterCollected(CoinCollector coinCollector)
		{
				coinCollector.CoinCount++;
		}

		/// <summary>
		/// Repeats ItemFall.Process forever with a frame between runs; the caller must stop it with
		/// StopCoroutine.
		/// </summary>
		IEnumerator ConstantFall()
		{
				var itemFall = GlobalCacheFinder.FindObjectOfType<ItemFall> ();
				while (true) {
						yield return itemFall.Process ();
						yield return null;
				}
		}

		/// <summary>
		/// Only sprites with alpha above 0.3 fade, outermost first. With M the largest distance, a
		/// sprite at the center keeps alpha clamp01(4 - 4t) and stays opaque until t = 0.75. A
		/// sprite at distance M gets clamp01(1 - 4t) and is gone by t = 0.25.
		/// </summary>
		IEnumerator FadeOutField() {
				var renderers = gridState.GetComponentsInChildren<SpriteRenderer>().Where(sr => sr.color.a > 0.3).ToArray();
				foreach (var ps in gridState.GetComponentsInChildren<ParticleSystem>()) {
						ps.Stop();
				}
				var center = Vector3.zero;
				foreach(var cell in gridState)
				{
						center += cell.transform.position;
				}
				center *= 1f / gridState.Count();
				var maxDist = renderers.Max(r => (r.transform.position - center).magnitude); 
				// In bot mode the 1.5-second fade is skipped and the field is moved at once.
				if (!GridState.botMode) {
						for (float t = 0f; t < 1f; t += Time.deltaTime / 1.5f) {
								foreach (var r in renderers) {
										var d = (r.transform.position - center).magnitude;
										d =	(maxDist - d) * 3f - t * maxDist * 4f;
										var a = Mathf.Clamp01(1f + d / maxDist);
										var color = r.color;
										color.a = a;
										r.color = color;
								}
								yield return null;
						}
				}
				// The grid is shifted 1000 units up instead of being disabled, so its objects stay
				// active.
				gridState.transform.localPosition = new Vector3(0f, 1000f ,0f);
				GlobalCacheFinder.FindObjectOfType<BackgroundMusic>().Stop(1.5f);
		}


		/// <summary>
		/// Meow time: each turn left turns a plain piece into a line booster while its coin flies to
		/// the coin counter; every DETONATE_COUNT boosters fire with the field refilling around them.
		/// Then the field fades, the music stops and the victory shows.
		/// </summary>
		public override IEnumerator Process() {
				// Stays true until the next LevelStarted broadcast.
				activated = true;
				var coins = GlobalCacheFinder.FindObjectOfType<CoinCollector>();
				var victory = GlobalCacheFinder.FindObjectOfType<VictoryUI>();
				var ui = GlobalCacheFinder.GetComponentCached<Animator>(GameObject.Find("/BaseUI"));
				victory.Block();
				// The meow-time panel is shown and hidden only when turns remained at the start.
				showPanel = turnCounter.turns > 0;
				if (showPanel) ui.SetTrigger(hashMeowTimeShow);
				while (turnCounter.turns > 0) {
						var boosters = new List<BoostItem>();
						var flights = new List<CoinTrajectory>();
						// Each booster costs one turn: 7 turns left gives batches of 3, 3 and 1.
						while (turnCounter.turns > 0 && boosters.Count < DETONATE_COUNT) {
								// A random idle base piece; when none is left the batch ends early
								// and the remaining turns stay unspent.
								var piece = gridState.items.Where(i => i.idle && heroModeSpawnItem.Contains(i.type)).Shuffle().FirstOrDefault();
								if (piece == null) break;
								turnCounter.turns--;
								var booster = (BoostItem)itemFactory.Create(ItemType.CROSS);
								((ItemWithState)booster).state = Random.Range(0, 2);
								piece.FadeReplaceItem(booster);
								boosters.Add(booster);
								if (effectPrefab != null) Instantiate(effectPrefab, booster.transform.position, Quaternion.identity);
								var flight = new CoinTrajectory { onFinish = () => CoinForBoosterCollected(coins) };
								flight.Init(Instantiate(coinPrefab, turnCounter.turnsTextPosition, Quaternion.identity).transform, coins.txt.transform.position);
								flights.Add(flight);
						}
						// A batch with no boosters ends the run even if turns remain.
						if (boosters.Count == 0) break;
						// Boosters fire only after every coin of the batch has landed.
						yield return ProcessCoinTrajectories(flights.ToArray());
						// Items keep falling while boosters go off, and this fall is stopped once
						// the grid is idle and nothing is collecting.
						var fall = StartCoroutine(ConstantFall());
						// Boosters that are no longer active and enabled are skipped.
						foreach (var booster in boosters.Where(b => b.isActiveAndEnabled)) booster.Activate();
						yield return new WaitUntil(() => gridState.idle && !gridState.collecting);
						StopCoroutine(fall);
						yield return loop.MatchAndFall();
				}
				if (showPanel) ui.SetTrigger(hashMeowTimeHide);
				if (charInLvl != null) {
						var cat = charInLvl.GetComponentInChildren<Animator>();
						if (cat != null) cat.SetTrigger(hashVictory);
				}
				yield return FadeOutField();
				ui.SetTrigger(hashVictoryUI);
				victory.Show();
		}

		/// <summary>
		/// Always true, so GridLoop runs this every time the target is reached.
		/// </summary>
		public override bool processAvailable {
				get {
					return true;
				}
		}


}
