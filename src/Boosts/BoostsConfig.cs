/*
 * Per-boost settings come from one asset, loaded from Resources "boostsConfig" on first use and
 * then kept; the indexer searches boostConfigList for a type.
 */
using System.Linq;
using UnityEngine;

namespace Boosts {
	/// <summary>
	/// Each boost's name, description, art, unlock level and start-booster flag, loaded from
	/// Resources "boostsConfig".
	/// </summary>
	public class BoostsConfig : ScriptableObject {
		private static BoostsConfig instance;

		public static BoostsConfig Instance {
			get {
				// A failed load leaves instance null, so the next access tries again.
				if (instance == null) instance = Resources.Load<BoostsConfig>("boostsConfig");
				return instance;
			}
		}

		[System.Serializable]
		public class BoostConfiguration {
			public BoostType type;
			public string name;
			public string description;
			public Sprite sprite;
			public Sprite shadow;
			public int unlockedLevel;
			public bool isStartBooster;
		}

		public BoostConfiguration[] boostConfigList = new BoostConfiguration[0];

		public BoostConfiguration this[BoostType type] {
			// When several entries share a type, the first one wins; a type with no entry gives
			// null.
			get { return boostConfigList.FirstOrDefault(i => i.type == type); }
		}
	}
}
