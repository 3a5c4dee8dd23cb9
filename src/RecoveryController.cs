/*
 * Builds one BoostPrefs per Boosts.BoostType, then ticks once a second for as long as the
 * component runs. Each tick calls HealthPrefs.CheckRecovery and broadcasts TimerSignal.
 */
using System;
using System.Collections;
using UnityEngine;

public class RecoveryController : MonoBehaviour
{

	private BoostPrefs[] boosts;

	private void Awake()
	{
		String[] keys = Enum.GetNames(typeof(Boosts.BoostType));
		boosts = new BoostPrefs[keys.Length];
		for (int i = 0; i < keys.Length; i++)
		{
			// Parsing each name back gives its enum value, so the array follows the order that
			// GetNames returns.
			boosts[i] = new BoostPrefs((Boosts.BoostType) Enum.Parse(typeof(Boosts.BoostType), keys[i]));
		}
	}

	private IEnumerator Start()
	{

		while (true)
		{
			HealthPrefs.CheckRecovery();
			Broadcaster.SendEvent("TimerSignal", null);
			// WaitForSeconds uses scaled time, so a timeScale of 0 stops the ticks.
			yield return new WaitForSeconds(1.0f);
		}
	}
}
