/*
 * Drives the board's turn cycle as one long coroutine. Awake looks up some components and adds the
 * rest of the grid steps to this GameObject. Run starts Loop, and each pass of Loop does three
 * things in order. It settles the board with MatchAndFall, then runs the board processors (scroll,
 * jelly, shuffle, oyster, page switch). Then it either ends the level through HeroMode or waits
 * for outside code to assign cmd and plays that command. MatchAndFall applies matches in a fixed
 * priority, waits for the grid to go idle, drops items, and repeats until no match, collection or
 * motion remains; the current phase is exposed through state.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class GridLoop : MonoBehaviour
{
		/// <summary>
		/// Phase the loop is in, readable by other code through state; it is set at each step of
		/// Loop and MatchAndFall.
		/// </summary>
		public enum LoopState
		{
				STOPPED = 0,
				STARTED,
				BEFORE_CMD,
				WAIT_CMD,
				PROCESS_CMD,
				AFTER_CMD,
				MATCHING,
				COLLECTING,
				FALLING,
				INIT,
		}

		/// <summary>
		/// Assigned by outside code to the command coroutine to play next; Loop waits while it is
		/// null and clears it after running it.
		/// </summary>
		public IEnumerator cmd;
		/// <summary>
		/// A command may set this to true so Loop waits for another command in the same turn,
		/// skipping the after-command pass; it is reset to false before each wait.
		/// </summary>
		public bool cmdFailed;
		[SerializeField]
		private LoopState _state;

		public LoopState state {
				get { return _state; }
		}


		HeroMode heroMode;
		ItemFall fallAction;
		Shuffle shuffleAction;
		CombinationAnalyzer combinationAnalyzer;
		TurnCounter turnCounter;
		CoverBreak breakCoverMatcher;
		BreakableMatch breakableMatchAction;
		CollectAction collectAction;
		Match5Action match5Action;
		MatchCrossAction matchCrossAction;
		Match4Action match4Action;
		BasicMatchAction match3Action;
		MatchSquare matchSquare;
		BonusProducer bonusProducer;
		MoveDirectionAction moveDirectionAction;
		GridState gridState;
		OysterProcessor oysterProcessor;
		LevelManager levelManager;
		HiddenSystem hiddenSystem;
		JellyProcessor jellyProcessor;
		JellyProcessor2 jellyProcessor2;
		BoostActivator boostActivator;
		ProducerProcessor producerProcessor;
		SwitchPageAction switchPageAction;
		ScrollProcessor scrollProcessor;

		/// <summary>
		/// Looked-up components must already exist on this object or in the scene. The actions
		/// added here read GridState in their Awake, so GridState has to be on this GameObject
		/// before Awake runs.
		/// </summary>
		void Awake ()
		{
				turnCounter = GlobalCacheFinder.FindObjectOfType<TurnCounter>();
				levelManager = GlobalCacheFinder.FindObjectOfType<LevelManager>();
				heroMode = GetComponent<HeroMode> ();
				gridState = GetComponent<GridState>();
				shuffleAction = GetComponent<Shuffle>();
				combinationAnalyzer = GetComponent<CombinationAnalyzer>();
				hiddenSystem = GetComponent<HiddenSystem>();
				match5Action = gameObject.AddComponent<Match5Action>();
				match4Action = gameObject.AddComponent<Match4Action>();
				matchCrossAction = gameObject.AddComponent<MatchCrossAction>();
				matchSquare = gameObject.AddComponent<MatchSquare>();
				fallAction = gameObject.AddComponent<ItemFall>();
				breakCoverMatcher = gameObject.AddComponent<CoverBreak>();
				breakableMatchAction = gameObject.AddComponent<BreakableMatch>();
				collectAction = gameObject.AddComponent<CollectAction>();
				match3Action = gameObject.AddComponent<BasicMatchAction>();
				bonusProducer = gameObject.AddComponent<BonusProducer>();
				moveDirectionAction = gameObject.AddComponent<MoveDirectionAction>();
				oysterProcessor = gameObject.AddComponent<OysterProcessor>();
				jellyProcessor = gameObject.AddComponent<JellyProcessor>();
				jellyProcessor2 = gameObject.AddComponent<JellyProcessor2>();
				boostActivator = gameObject.AddComponent<BoostActivator>();
				producerProcessor = gameObject.AddComponent<ProducerProcessor>();
				switchPageAction = gameObject.AddComponent<SwitchPageAction>();
				scrollProcessor = gameObject.AddComponent<ScrollProcessor>();
		}

		/// <summary>
		/// Guards Run against starting a second Loop coroutine.
		/// </summary>
		bool running;

		public void Run ()
		{
				if (!running) {
						_state = LoopState.STARTED;
						// Stop ends this with StopAllCoroutines, which also ends every other
						// coroutine this component started.
						StartCoroutine ("Loop");
						running = true;
				} else {
						// already running
				}
		}

		public void Stop ()
		{
				if (running) {
						running = false;
						StopAllCoroutines ();
						_state = LoopState.STOPPED;
				}
		}

		
		IEnumerator Loop ()
		{
			// Turn count recorded before the previous command; starting at 0 keeps the
			// move-direction step from running on the first pass.
			var oldTurns = 0;
			var won = false;
			cmd = null;
			// Nothing happens until the scene that holds this grid is the active scene.
			yield return new WaitUntil(() => SceneManager.GetActiveScene() == this.gameObject.scene);
			while (true) {
					yield return MatchAndFall ();
					_state = LoopState.BEFORE_CMD;
					// Runs only when turns dropped since the last pass: with oldTurns 20 and a
					// command leaving 19, 20 > 19 so the items move and the board settles again.
					if (oldTurns > turnCounter.turns && moveDirectionAction.processAvailable) {
							yield return moveDirectionAction.Process ();	
							yield return MatchAndFall ();
					}
					yield return new WaitForEndOfFrame();
					yield return new WaitForEndOfFrame();
					// A settle can start a new collection, so this repeats until a settle ends
					// with nothing collecting.
					while (gridState.collecting) {
						yield return new WaitWhile(() => gridState.collecting);
						yield return MatchAndFall();
					}
					if (gridState.collecting) {
						yield return new WaitWhile(() => gridState.collecting);
					}
					// Scrolling can create matches, so every scroll is followed by a settle for as
					// long as the processor reports work.
					while (scrollProcessor.processAvailable) {
						yield return scrollProcessor.Process();
						yield return MatchAndFall();
					}
					if (jellyProcessor.processAvailable) {
						yield return jellyProcessor.Process();
					}
					if (jellyProcessor2.processAvailable) {
						yield return jellyProcessor2.Process();
					}
					// A shuffle rearranges pieces and can form matches, hence the settle right
					// after it.
					if (shuffleAction.processAvailable) {
						yield return shuffleAction.Process ();
						yield return MatchAndFall ();
					}
					if (oysterProcessor.processAvailable) {
						yield return oysterProcessor.Process ();
					}
					// Scroll, page switch and shuffle are checked a second time after the oyster
					// step, which may change what they see.
					while (scrollProcessor.processAvailable) {
						yield return scrollProcessor.Process();
						yield return MatchAndFall();
					}
					if (switchPageAction.processAvailable) {
						yield return switchPageAction.Process();
					}
					if (shuffleAction.processAvailable) {
						yield return shuffleAction.Process ();
						yield return MatchAndFall ();
					}
					won = levelManager.targetReached;
					// Saved after all board steps, so the next pass can tell whether the coming
					// command spent a turn.
					oldTurns = turnCounter.turns;
					// On reaching the target, HeroMode (which always reports work) plays out the
					// remaining turns, then FinishLevel is broadcast and the break ends Loop for
					// good.
					if (levelManager.targetReached) {
						_state = LoopState.WAIT_CMD;
						yield return null;
						_state = LoopState.PROCESS_CMD;
						if (heroMode.processAvailable) {
								yield return heroMode.Process ();
						}
						_state = LoopState.STOPPED;
						Broadcaster.Broadcast("FinishLevel");
						break;
                    }
                    
					_state = LoopState.WAIT_CMD;
					// At zero turns, TurnOut is broadcast and the loop blocks until something adds
					// turns; the level is not ended here.
					if (turnCounter.turns == 0)
					{
						Broadcaster.Broadcast("TurnOut");
						yield return new WaitUntil(() => turnCounter.turns > 0);
					}
					do {
							cmdFailed = false;
							_state = LoopState.WAIT_CMD;
									
							// While waiting, any pending fall is settled first; otherwise cmd is
							// polled each frame for about one second (roughly 60 frames at 60 fps)
							// before falls are checked again.
							while (cmd == null) {
									if (fallAction.processAvailable) {
											yield return MatchAndFall ();
											_state = LoopState.WAIT_CMD;
									} else {
										var t = 0f;
										while (t < 1f && cmd == null)
										{
											yield return null;
											t += Time.deltaTime;
										}
									}
							}
							_state = LoopState.PROCESS_CMD;
							// Yielding the command runs it to completion inside this coroutine;
							// clearing it afterward makes the next turn wait for a new one.
							yield return cmd;
							cmd = null;
					} while (cmdFailed);
					_state = LoopState.AFTER_CMD;
			}
		}

		/// <summary>
		/// Also called by HeroMode between booster batches, so it must work both inside and outside
		/// Loop.
		/// </summary>
		public IEnumerator MatchAndFall ()
		{
				do {
						// Each pass starts one frame later, so a pass never completes in the same
						// frame it began.
						yield return null;
						_state = LoopState.MATCHING;
						// Larger patterns are checked before three-in-a-row, and each step runs
						// only if it reports work at that moment.
						if (match5Action.processAvailable) {
								yield return match5Action.Process ();
						}
						if (matchCrossAction.processAvailable) {
								yield return matchCrossAction.Process ();
						}
						if (match4Action.processAvailable) {
								yield return match4Action.Process ();
						}
						if (matchSquare.processAvailable) {
							yield return matchSquare.Process();
						}
						if (match3Action.processAvailable) {
								yield return match3Action.Process ();
						}				
						if (breakableMatchAction.processAvailable) {
								yield return breakableMatchAction.Process ();
						}
						if (boostActivator.processAvailable) {
								yield return boostActivator.Process ();
						}
						// No bonus pieces are produced while hero mode is active.
						if (!heroMode.activated && bonusProducer.processAvailable) {
								bonusProducer.Process ();
						}
						if(collectAction.processAvailable)
						{
								yield return collectAction.Process();
						}
						if(hiddenSystem.processAvailable)
						{
								yield return hiddenSystem.Process();
						}
						if(producerProcessor.processAvailable)
						{
								yield return producerProcessor.Process();
						}
						_state = LoopState.FALLING;
						
						// Falling waits until every item is idle.
						if(!gridState.idle) {
								yield return new WaitUntil(() => gridState.idle);
						}

						if (fallAction.processAvailable) {
								yield return fallAction.Process ();
						}

						// Any item under the grid that has no cell and is not yet collected is
						// sent to collection.
						foreach(var item in (from item in from Transform child in gridState.transform select GlobalCacheFinder.GetComponentCached<AbstractItem>(child) where item != null && !item.cell && !item.collected select item))
						{
							item.CollectingAbstractItem();
						}

						bonusProducer.ReactivateBoosters();
				} while (combinationAnalyzer.IsMatchAvailable () || gridState.collecting || !gridState.idle);
				// One last hidden-system pass and booster reactivation once the board is fully
				// settled.
				if (hiddenSystem.processAvailable) {
						yield return hiddenSystem.Process ();
				}
				bonusProducer.ReactivateBoosters ();
		}
}
