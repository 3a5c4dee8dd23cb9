/*
 * Defines the record types of an operation log. Each record's constructor stamps the session id,
 * creation time, current level and whether the player is on the map, and takes the next sequence
 * number from the persisted localNum counter. Save then writes the record as JSON into
 * ExtPlayerPrefs under OPLOG_RECORD_PREFIX plus that number, and OpLogConnector's upload loop
 * reads it from there. Subclasses add their own fields and state through modifying whether they
 * change player state; those that do record themselves as the latest change of their group and
 * always force upload and persistence. Save also broadcasts "OpLogEvent" with the record.
 */
using System;
using UnityEngine;
namespace Net
{
	public partial class OpLogConnector
	{
        /// <summary>
        /// Groups of state a record can change; OpLogConnector.CanSync compares the last record
        /// number stored for a group with what the server has acknowledged.
        /// </summary>
        public enum ModGroup
        {
            PROFILE
            , QUEST
            , NONE
        }

		[Serializable]
		public abstract class TransferOplog {
			/// <summary>
			/// Type tag written into the JSON; each subclass passes its own fixed value.
			/// </summary>
			public string cls;
			public long created;
			public string sid;
			public string reason;

			/// <summary>
			/// Sequence number shared by all record types; it is also the storage key suffix, so
			/// each number holds exactly one stored record.
			/// </summary>
			public int num;
			public int evt;
			public int lvl;
			public bool onMap;

			/// <summary>
			/// NONE means the record changes no tracked state, and Save then keeps the caller's
			/// upload and persist flags.
			/// </summary>
			protected abstract ModGroup modifying { get; }
			public TransferOplog(string cls, string reason)
			{
				this.reason = reason;
				this.cls = cls;
				created = UnixTimeHelper.ToUnixMillis(DateTime.Now);
                sid = OpLogConnector.sid;
				// Increments the persisted counter before reading it back, so numbering starts at
				// 1 and the first record after a fresh install is number 1.
				OpLogConnector.localNum++;
				num = OpLogConnector.localNum;
				// Level and event come from the active scene: the current level inside a level,
				// otherwise the last level with event 0.
				LevelDescriptor.LevelID lvlId = actualLvlId;
				evt = lvlId.eventNumber;
                lvl = (int)lvlId.levelNumber;
                onMap = OpLogConnector.onMap;
			}
			/// <summary>
			/// Saving again under the same num overwrites the stored JSON; the session loop relies
			/// on this to update the duration of a record in place.
			/// </summary>
			public virtual void Save (bool forceUpload = false, bool persist = true)
			{
				if (modifying != ModGroup.NONE)
				{
					// Stores this record's number as the group's latest change, so CanSync returns
					// false until the server has acknowledged at least this number.
					OpLogConnector.setLastModifyingRecord(modifying, num);
					forceUpload = true;
					persist = true;
				}
                ExtPlayerPrefs.SetString(OPLOG_RECORD_PREFIX + num, JsonUtility.ToJson(this), persist);
                // OR-ed in so that one record cannot clear a force request made earlier by
                // another.
                OpLogConnector.needForceUpload = forceUpload || OpLogConnector.needForceUpload;
                Broadcaster.SendEvent("OpLogEvent", this);
			}
		}

		/// <summary>
		/// Adds a signed amount of change; session records use it as a duration in seconds, rate
		/// records as the rating.
		/// </summary>
		public abstract class TransferOplogWithDelta : TransferOplog {
			public int delta;

			public TransferOplogWithDelta(string cls, string reason, int delta) : base(cls, reason)
			{
				this.delta = delta;
			}
		}

		public class SessionOpLog : TransferOplogWithDelta {
			public string deviceModel;
			public string graphicsDeviceName;
			public string graphicsDeviceVendor;
			public string operatingSystem;
			public int processorCount;
			public int processorFrequency;
			public string processorType;
			public int systemMemorySize;
			
			public string country;
			public string city;
			public string ip;
			public string idfa;

			public int versionMajor;
			public int versionMinor;

			public int w;
			public int h;

			/// <summary>
			/// Captures device, location, advertising id, app version and screen size once, when
			/// the record is created.
			/// </summary>
			public SessionOpLog(string reason, int delta) : base (".SessionOpLog", reason, delta)
			{
				deviceModel = SystemInfo.deviceModel;
				graphicsDeviceName = SystemInfo.graphicsDeviceName;
				graphicsDeviceVendor = SystemInfo.graphicsDeviceVendor;
				operatingSystem = SystemInfo.operatingSystem;
				processorCount = SystemInfo.processorCount;
				processorFrequency = SystemInfo.processorFrequency;
				processorType = SystemInfo.processorType;
				systemMemorySize = SystemInfo.systemMemorySize;

				country = OpLogConnector.country;
				city = OpLogConnector.city;
				ip = OpLogConnector.ip;
				idfa = OpLogConnector.idfa;

				// Splits the version at the first dot only, e.g. "1.5" gives major 1 and minor 5;
				// text that does not parse leaves that part at 0.
				var pts = version.Split(new char[] {'.'}, 2);
				Int32.TryParse(pts[0], out versionMajor);
				Int32.TryParse(pts[1], out versionMinor);

				// In low-resolution mode width and height are left at 0.
				if (!DefaultSettings.lowRes)
				{
					w = Screen.width;
					h = Screen.height;
				}
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.NONE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		public class CrystalOpLog : TransferOplogWithDelta {
			public string subReason;
			public int cnt;
			public CrystalOpLog(string reason, string subReason, int cnt, int delta) : base(".CrystalOpLog", reason, delta)
			{
				this.subReason = subReason;
				this.cnt = cnt;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		public class InviteOpLog : TransferOplogWithDelta {
			public InviteOpLog(string reason, int delta) : base(".InviteOpLog", reason, delta) 
			{
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		public class BoostOpLog : TransferOplogWithDelta {
			public int booster;
			public string subReason;
			public int crystals;
			public int coins;
			public bool infinite;

			public BoostOpLog (Boosts.BoostType booster, string reason, int delta, string subReason, int crystals = 0, int coins = 0, bool infinite = false) : base(".BoostOpLog", reason, delta)
			{
				this.crystals = crystals;
				this.coins = coins;
				this.booster = (int)booster;
				this.subReason = subReason;
				this.infinite = infinite;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		/// <summary>
		/// Purchase record; it derives from TransferOplog directly, so it has no delta.
		/// </summary>
		public class DepositOpLog : TransferOplog {
			public string subReason;
			public float amount;
			public string ref1;
			public string ref2;
			public string ref3;
			public string ref4;
            public string[] reference;
			public string receipt;
			public string transactionId;
			/// <summary>
			/// Being properties rather than fields, currency and price are not written by
			/// JsonUtility.ToJson in Save.
			/// </summary>
			public string currency { get; set; }
			public string price { get; set; }

			public DepositOpLog(string transactionId, string receipt, string[] reference, string reason, string subReason, float amount, string currency = "USD", string price = null)
				: base(".DepositOpLog", reason)
			{
				this.subReason = subReason;
				this.amount = amount;
				this.receipt = receipt;
				this.transactionId = transactionId;
				this.currency = currency;
				// Without a price the amount's default string form is used, e.g. 4.99f becomes
				// "4.99".
				this.price = price == null ? amount.ToString () : price;
				// Copies up to four reference entries into ref1 to ref4; with fewer entries, or a
				// null array, the exception is swallowed and the later refs stay null, while the
				// full array is still kept in reference.
				try
				{
					ref1 = reference[0];
					ref2 = reference[1];
					ref3 = reference[2];
					ref4 = reference[3];
				}
				catch {}
                this.reference = reference;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		public class HealthOpLog : TransferOplogWithDelta {
			public long recovery;
			public int crystals;
			public HealthOpLog (string reason, int delta, int crystals, DateTime? recovery = null) : base(".HealthOpLog", reason, delta)
			{
				// A missing recovery time means now.
				if (!recovery.HasValue)
				{
					recovery = DateTime.Now;
				}
				this.recovery = UnixTimeHelper.ToUnixMillis(recovery.Value);
				this.crystals = crystals;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}
		}

		public class MessageOpLog : TransferOplogWithDelta
		{
			public bool rcpt;
			public bool gift;

			public MessageOpLog(string reason, bool rcpt, bool gift, int delta) : base(".MessageOpLog", reason, delta)
			{
				this.rcpt = rcpt;
				this.gift = gift;
			}

			protected override ModGroup modifying
			{
				get
				{
					return ModGroup.NONE;
				}
			}
		}

		public class ConfigOpLog : TransferOplog {
			public bool state;
			public ConfigOpLog(string reason, bool state) : base(".ConfigOpLog", reason)
			{
				this.state = state;
			}
			protected override ModGroup modifying {
				get {
					return ModGroup.NONE;
				}
			}
		}

		public class LinkOpLog : TransferOplog {
			public bool defer;
			public LinkOpLog(string reason, bool defer = false) : base(".LinkOpLog", reason)
			{
				this.defer = defer;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.NONE;
				}
			}
		}

		public class LoginOpLog : TransferOplog {
			public string place;
			public LoginOpLog(string reason, string place) : base(".LoginOpLog", reason)
			{
				this.place = place;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.NONE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		public class RateOpLog : TransferOplogWithDelta {
			public RateOpLog(string reason, int rate) : base(".RateOpLog", reason, rate)
			{
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.NONE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		public class LevelOpLog : TransferOplog {
			public string version;
			public uint score;
			public uint stars;
			public string log;
			public int duration;
			public int startMoves;
			public string targets;
			public float fps10;
			public float fps20;
			public float fps30;
			public float fps40;
			public float fps50;
			public float fps60;

			/// <summary>
			/// Builds a level record for an explicit level and event, overwriting the values the
			/// base constructor took from the scene, and fills version and start moves from that
			/// level's descriptor.
			/// </summary>
			public LevelOpLog(int evt, int lvl, string reason)
				: base(".LevelOpLog", reason)
			{
				this.lvl = lvl;
				this.evt = evt;
				var levelDescriptor = LevelDescriptor.Get(new LevelDescriptor.LevelID((uint)lvl, evt));
				version = levelDescriptor.version;
				startMoves = levelDescriptor.turns;
			}

			public LevelOpLog(string reason, int duration = 0, string log = null, float[] fpsStat = null)
				: base(".LevelOpLog", reason)
			{
				// Reads lvl and evt, which the base constructor has already set from the active
				// scene.
				var levelDescriptor = LevelDescriptor.Get(new LevelDescriptor.LevelID((uint)this.lvl, evt));
				version = levelDescriptor.version;
				// Score and stars are always set to 1 here.
				score = 1u;
				stars = 1u;
				this.log = log;
				this.duration = duration;
				startMoves = levelDescriptor.turns;
				// Each target becomes its item type cast to a char, then "=" and the count, and
				// entries are joined by commas, e.g. item type 65 with count 3 gives "A=3".
				targets = string.Join(",", Array.ConvertAll<LevelDescriptor.TargetDescriptor, string>(levelDescriptor.target, t => "" + (char)t.itemType + "=" + t.count));
				// FPS figures are used only when exactly six are given, one per field from fps10
				// to fps60.
				if (fpsStat != null && fpsStat.Length == 6)
				{
					fps10 = fpsStat[0];
					fps20 = fpsStat[1];
					fps30 = fpsStat[2];
					fps40 = fpsStat[3];
					fps50 = fpsStat[4];
					fps60 = fpsStat[5];
				}
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
				// Game log prefs are cleared after saving unless the game runs in bot mode.
				if (!AbstractItem.botMode)
				{
					GameLog.CleanPrefs();
				}
			}
		}

		public class AdOpLog : TransferOplog {
			public string provider;
			public bool reward;
			public AdOpLog(string provider, string reason, bool reward) : base(".AdOpLog", reason)
			{
				this.provider = provider;
				this.reward = reward;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.NONE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		public class ImpressionOpLog : TransferOplog
		{
			public string subReason;
			public string source;
			public PricingConnector.OfferTransfer offer { get; set; }
			public ImpressionOpLog(string reason, string subReason = null, string source = null, PricingConnector.OfferTransfer offer = null) : base(".ImpressionOpLog", reason)
			{
				this.subReason = subReason;
				this.source = source;
				this.offer = offer;
			}

			protected override ModGroup modifying
			{
				get
				{
					return ModGroup.NONE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true)
			{
				base.Save(forceUpload, persist);
			}
		}

		public class TutorialOpLog : TransferOplog {
			public int step;

			public TutorialOpLog(int step, string reason) : base(".TutorialOpLog", reason)
			{
				this.step = step;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.NONE;
				}
			}

			public override void Save(bool forceUpload = false, bool persist = true) {
				base.Save(forceUpload, persist);
			}
		}

		public class QuestOpLog : TransferOplog {
			public string name;
			public int delta1;
			public int delta2;
			public int delta3;
			public long createdLocal;
			public bool free;
			public int crystals;
			/// <summary>
			/// createdLocal repeats the creation time in local milliseconds; free is true exactly
			/// when crystals is 0.
			/// </summary>
			public QuestOpLog(string name, string reason, int crystals, int delta1 = 0, int delta2 = 0, int delta3 = 0) : base(".QuestOpLog", reason)
			{
				this.name = name;
				this.delta1 = delta1;
				this.delta2 = delta2;
				this.delta3 = delta3;
				createdLocal = UnixTimeHelper.ToUnixMillis(DateTime.Now);
				free = crystals == 0;
				this.crystals = crystals;
			}
			/// <summary>
			/// QUEST has no case of its own in OpLogConnector.GetModGroupKey, so its latest record
			/// number is stored under the same key as NONE.
			/// </summary>
			protected override ModGroup modifying {
				get {
					return ModGroup.QUEST;
				}
			}
		}

		public class WheelOpLog : TransferOplog {
			public long lastSpin;
			public WheelOpLog(string reason) : base(".WheelOpLog", reason)
			{
				// Spin time is the moment the record is made.
				lastSpin = UnixTimeHelper.ToUnixMillis(DateTime.Now);
			}
			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}
		}

		public class OfferOpLog : TransferOplog {
			public long activation;
			public long till;
			public int activationLvl;
			public string offerName;
			public OfferOpLog(DateTime activation, DateTime till, int activationLvl, string offerName, string reason) : base(".OfferOpLog", reason)
			{
				// Both times are converted to Unix milliseconds before storing.
				this.activation = UnixTimeHelper.ToUnixMillis(activation);
				this.till = UnixTimeHelper.ToUnixMillis(till);
				this.activationLvl = activationLvl;
				this.offerName = offerName;
			}

			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}
		}

		public class DailyOpLog : TransferOplog {
			public long claim;
			public int number;
			public DailyOpLog(DateTime claim, int number, string reason) : base(".DailyOpLog", reason)
			{
				this.claim = UnixTimeHelper.ToUnixMillis(claim);
				this.number = number;
			}
			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}
		}

		public class EventOpLog : TransferOplog {
			public long expires;
			public int evtLvl;
			public int number;
			public int state;
			public EventOpLog(string reason, long expires, int evtLvl, int number, int state) : base(".EventOpLog", reason)
			{
				this.expires = expires;
				this.evtLvl = evtLvl;
				this.number = number;
				this.state = state;
			}
			protected override ModGroup modifying {
				get {
					return ModGroup.PROFILE;
				}
			}
		}
	}
}
