/*
 * Runs in-app purchases through Unity IAP, with a Facebook Canvas payment path beside it. Start
 * waits until PricingConnector.pricing exists, then registers every store item as a consumable and
 * starts store initialization, and OnInitialized fills the static controller fields and sets
 * ready. Purchase logs a checkout, remembers the offer under its store item id, shows a waiting
 * dialog until storeAction is set, and asks the store to buy. The store callback drops repeated
 * transaction ids, validates the receipt and passes on to the string overload of ProcessPurchase,
 * which looks the offer up again and grants crystals and extras. All state is static, so only the
 * first Start initializes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using System;
using LocalizationEditor;
using Facebook.Unity;
using UnityEngine.Purchasing.Security;
using System.Linq;
using UnidecodeSharpFork;
using Net;

public class Purchaser : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Set only in OnInitialized; IsInitialized requires both this and the extension provider to be
	/// non-null.
	/// </summary>
	private static IStoreController m_StoreController;
	private static IExtensionProvider m_StoreExtensionProvider;
	/// <summary>
	/// Polled by the waiting dialog: Purchase clears it, and ProcessPurchase and OnPurchaseFailed
	/// set it to close the dialog.
	/// </summary>
	private static bool storeAction;

	/// <summary>
	/// Must be set before Purchase, because string.Join throws on a null array; it is joined with
	/// "." for the checkout log and passed whole to the deposit log.
	/// </summary>
	public static string[] reference;

	private static Dictionary<string, string> _currencyCodes = null;
	/// <summary>
	/// Loaded lazily from the "currency" text resource: each line is split on commas, the first
	/// field is the key and the second the value, and a later line with the same key overwrites an
	/// earlier one. If the resource is missing, the empty dictionary is kept and never reloaded.
	/// </summary>
	private static Dictionary<string, string> currencyCodes
	{
		get
		{
			if (_currencyCodes == null)
			{
				_currencyCodes = new Dictionary<string, string>();
				TextAsset text = Resources.Load<TextAsset>("currency");
				if (text != null)
				{
					foreach (string[] code in text.text.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(i => i.Split(new char[] { ',' })))
					{
						_currencyCodes[code[0]] = code[1];
					}
				}
			}

			return _currencyCodes;
		}
	}

	private const string CRYSTAL_PREFIX = "crystal";

	public static string offerDepositorPrice;
	public static string offerNonDepositorPrice;

	public static bool ready
	{
		get;
		private set;
	}

	private static bool initialized = false;
	/// <summary>
	/// Filled by DownloadWebGlPrices, keyed by store item name; GetPrice reads the store instead.
	/// </summary>
	private static Dictionary<string, decimal> prices = new Dictionary<string, decimal>();
	

	private IEnumerator Start()
	{
		if (!initialized)
		{
			initialized = true;
			// InitializePurchasing iterates pricing.storeItems, so it cannot run before pricing
			// arrives.
			yield return new WaitUntil(() => PricingConnector.pricing != null);

			InitializePurchasing();
		}
	}

	private const string URL_TEMPLATE = "https://lorvino.example/cats-life-story/fb-pay/{0}.html";

	/// <summary>
	/// For each store item, fetches its page and takes the amount in three splits: the text after
	/// the first "product:price:amount", then after the next content=", then up to the next quote.
	/// Example: product:price:amount" content="4.99" gives 4.99. A 200 status ends the item even if
	/// parsing fails (the item is then left out), and a 404 skips the item.
	/// </summary>
	private IEnumerator DownloadWebGlPrices()
	{
		foreach (var i in PricingConnector.pricing.storeItems)
		{
			while (true)
			{
				WWW www = new WWW(string.Format(URL_TEMPLATE, i.name));
				yield return www;

				if (www.GetStatusCode() == 200)
				{
					try
					{
						prices[i.name] = decimal.Parse(System.Text.RegularExpressions.Regex.Split(System.Text.RegularExpressions.Regex.Split(System.Text.RegularExpressions.Regex.Split(www.text, "product:price:amount")[1], "content=\"")[1], "\"")[0]);
					}
					catch {}

					break;
				}
				else
				if (www.GetStatusCode() == 404)
				{
					break;
				}
				// Any other status retries the same item every 10 seconds with no limit, so ready
				// waits for every item to reach 200 or 404.
				yield return new WaitForSeconds(10);
			}
		}
		ready = true;
	}

	private void InitializePurchasing()
	{
		if (IsInitialized())
		{
			return;
		}

		// UnityPurchasing.Initialize later calls OnInitialized or OnInitializeFailed on this
		// instance.
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

		foreach (var i in PricingConnector.pricing.storeItems)
		{
			builder.AddProduct(i.name, ProductType.Consumable);
		}


		UnityPurchasing.Initialize(this, builder);
	}


	private static bool IsInitialized()
	{
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}

	public static void Purchase(PricingConnector.OfferTransfer offer = null)
	{
		var refer = string.Join(".", reference);
		// Example: a joined reference of 80 characters keeps only its first 64.
		if (refer.Length > 64)
		{
			refer = refer.Substring(0, 64); // Server allow only 64-len.
		}

		new OpLogConnector.ImpressionOpLog(
			"CHECKOUT",
			offer.name,
			refer,
			offer
		).Save();

		var id = offer.storeItem;
		// Keyed by store item id so that ProcessPurchase can find the offer; a second purchase of
		// the same item replaces the earlier entry.
		startedPurchases[id] = offer;

		storeAction = false;
		// The dialog stays up until storeAction turns true, which happens only in a success or
		// failure callback.
		UIManager.UI<Waiting>().Show("Waiting/Store", 5, new WaitUntil(() => storeAction));

		BuyProductID(id);
	}



	private static void BuyWebGl(string id)
	{
		// Pays for quantity 1 of the item's page. The callback treats the payment as failed when
		// it is cancelled, has an error or an empty raw result, or has neither status "completed"
		// nor did_complete true. On success the payment_id becomes the transaction id, the raw
		// result becomes the receipt, and currency falls back to "USD".
		FB.Canvas.Pay(String.Format(URL_TEMPLATE, id), "purchaseitem", 1, null, null, null, null, null, delegate (IPayResult res)
		{
			if (res.Cancelled || (!string.IsNullOrEmpty(res.Error)) || (string.IsNullOrEmpty(res.RawResult)) ||
				(!res.ResultDictionary.ContainsKey("status") || !object.Equals(res.ResultDictionary["status"], "completed")) &&
				(!res.ResultDictionary.ContainsKey("did_complete") || !(bool)res.ResultDictionary["did_complete"]))
			{
				Broadcaster.Broadcast("PurchaseFailed");
			}
			else
			{
				// The callback is static, so it needs a live Purchaser to call the instance
				// method.
				GlobalCacheFinder.FindObjectOfType<Purchaser>().ProcessPurchase(id, res.ResultDictionary["payment_id"].ToString(), res.RawResult);
			}
		});
	}

	// Запуск транзакции в Unity Store.
	private static void BuyProductID(string productId)
	{
		// Exceptions are swallowed, and an uninitialized store or an unavailable product does
		// nothing, so storeAction stays false in those cases.
		try
		{
			// Убедитесь, что Purchasing уже инициализирована.

			if (IsInitialized())
			{
				// Пытаемся найти товар с таким идентификатором.

				Product product = m_StoreController.products.WithID(productId);

				// Если продукт найден и доступен для покупки...
				if (product != null && product.availableToPurchase)
				{
					// Запускаем транзакцию.
					m_StoreController.InitiatePurchase(product);
				}
				else
				{
				}
			}
			else
			{
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Returns the store's localized price, or 0 on any exception, including an uninitialized
	/// store.
	/// </summary>
	public static decimal GetPrice(string id)
	{
		try
		{
			var product = m_StoreController.products.WithID(id);
			return product.metadata.localizedPrice;
		}
		catch
		{
			return 0;
		}
	}

	/// <summary>
	/// Currency placement and code come from the first product with a positive localized price, not
	/// from the price argument; with no store or no products, this returns the bare number.
	/// </summary>
	public static string FormatPrice(decimal price, int numLen = 4)
	{
		if (m_StoreController == null || m_StoreController.products.all.Length == 0)
		{
			return price.ToString();
		}

		var product = m_StoreController.products.all.First(i => i.metadata.localizedPrice > 0);

		bool currencyPosition = true;

		var formatStr = product.metadata.localizedPriceString;

		// A leading non-digit means the symbol comes first; otherwise a trailing non-digit moves
		// it to the end, and a string that starts and ends with digits keeps it in front.
		if (formatStr[0] < '0' || formatStr[0] > '9')
		{
			currencyPosition = true;
		}
		else
		{
			var ind = formatStr.Length - 1;
			if (formatStr[ind] < '0' || formatStr[ind] > '9')
			{
				currencyPosition = false;
			}
		}
		
		var currencyStr = product.metadata.isoCurrencyCode;

		if (currencyCodes.ContainsKey(currencyStr))
		{
			currencyStr = currencyCodes[currencyStr];

			// A mapped symbol containing any character missing from Unidecoder.Chars falls back to
			// the ISO code.
			if (!string.IsNullOrEmpty(currencyStr) && currencyStr.Where(i => !Unidecoder.Chars.ContainsKey(i)).Any())
			{
				currencyStr = product.metadata.isoCurrencyCode;
			}
		}

		string numStr = FormatLongNum((float)price, numLen);

		return currencyPosition ? (currencyStr + " " + numStr) : (numStr + " " + currencyStr);
	}

	private static string FormatLongNum(float number, int len = 4)
	{
		var offset = len - 3;

		// e counts the groups of three digits past the first len-3 digits. Example with len 4 and
		// 12345: log10 ≈ 4.09, minus 1 gives 3.09, divided by 3 gives 1.03, so e is 1 and the
		// value becomes 12.345 with suffix K. For 0, log10 is negative infinity, so Max clamps it
		// and e is 0.
		int e = Mathf.FloorToInt((Mathf.Max(Mathf.Log10(number) - offset, 0)) / 3f);
		float eValue = Mathf.Pow(10f, e * 3);
		float rezultNum = number / eValue;

		string suffix = "";

		switch (e)
		{
			case 1: suffix = "K"; break;
			case 2: suffix = "M"; break;
			case 3: suffix = "B"; break;
			case 4: suffix = "T"; break;
		}
		if (string.IsNullOrEmpty(suffix))
		{
			// Without a suffix, values under 100 keep two decimals but drop ".00" (5 gives "5"),
			// and larger values are rounded to a whole number (250 gives "250").
			return rezultNum < 100 ? rezultNum.ToString("N2").Replace(".00", string.Empty) + suffix : Mathf.RoundToInt(rezultNum).ToString();
		}
		else
		{
			var res = rezultNum.ToString("N2");
			// Trims until the string is shorter than len and ends neither in '.' nor in a decimal
			// '0'. Example: "12.35" becomes "12.3", then "12.", then "12", so the result is "12K".
			while (res.Length >= len || (res.Contains(".") && res[res.Length - 1] == '0') || res[res.Length - 1] == '.')
			{
				res = res.Substring(0, res.Length - 1);
			}
			return res + suffix;
		}
	}

	#region IStoreListener
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_StoreController = controller;
		m_StoreExtensionProvider = extensions;

		ready = true;
	}

	/// <summary>
	/// The failure is ignored; ready and IsInitialized stay false, so BuyProductID does nothing.
	/// </summary>
	public void OnInitializeFailed(InitializationFailureReason error)
	{
	}

	[Serializable]
	public class TransactionId
	{
		public string id;
	}

	/// <summary>
	/// Every read parses the stored JSON array again, and a parse error gives an empty list. The
	/// setter ignores an empty list, so the stored list can never be cleared through it.
	/// </summary>
	private static List<TransactionId> transactionsId
	{
		get
		{
			try
			{
				return JsonArrayUtility.FromJson<TransactionId>(ExtPlayerPrefs.GetString(PREFS_TRANSACTION_ID, "[]")).ToList();
			}
			catch
			{
				return new List<TransactionId>();
			}
		}
		set
		{
			if (!value.Any())
			{
				return;
			}
			ExtPlayerPrefs.SetString(PREFS_TRANSACTION_ID, JsonArrayUtility.ToJson(value.ToArray()));
		}
	}

	/// <summary>
	/// Every path returns Complete, which tells Unity IAP that the purchase needs no further
	/// delivery.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		// Duplicate transaction protection
		if (transactionsId.Where(r => r.id.Equals(args.purchasedProduct.transactionID)).Count() > 0)
		{
			return PurchaseProcessingResult.Complete;
		}

		// The id is saved before validation, so a receipt that fails validation is also remembered
		// and never granted later.
		var list = transactionsId.ToList();
		list.Add(new TransactionId() { id = args.purchasedProduct.transactionID });
		transactionsId = list;

		// Validates against the Google Play and Apple tangle data and the app's bundle identifier.
		var validator = new CrossPlatformValidator(
			GooglePlayTangle.Data(),
			AppleTangle.Data(),
			Application.identifier);
		try
		{
			// On Google Play, result has a single product ID.
			// On Apple stores, receipts contain multiple products.
			IPurchaseReceipt[] result = validator.Validate(args.purchasedProduct.receipt);
			foreach (IPurchaseReceipt productReceipt in result)
			{
			}
		}
		catch (IAPSecurityException)
		{
			// An invalid receipt ends the purchase without granting anything.
			return PurchaseProcessingResult.Complete;
		}

		// Facebook.
		if (FB.IsInitialized)
		{
			FB.LogPurchase((float)args.purchasedProduct.metadata.localizedPrice, args.purchasedProduct.metadata.isoCurrencyCode);
		}

		ProcessPurchase(args.purchasedProduct.definition.id, args.purchasedProduct.transactionID, args.purchasedProduct.hasReceipt ? args.purchasedProduct.receipt : null, args.purchasedProduct.metadata.isoCurrencyCode, args.purchasedProduct.metadata.localizedPrice.ToString());
		return PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// The id must have been recorded by Purchase in this run, because the dictionary indexer
	/// throws on an unknown key.
	/// </summary>
	public void ProcessPurchase(string id, string transactionId, string receipt, string currency = "USD", string price = null)
	{
		storeAction = true;

		UserPrefs.depositor = true;

		var offer = startedPurchases[id];

		// The cost is taken from the first store item named id, or the default value if none
		// matches.
		new OpLogConnector.DepositOpLog(
			transactionId,
			receipt,
			reference,
			offer.name,
			id,
			PricingConnector.pricing.storeItems.Where(i => i.name == id).Select(i => i.cost).FirstOrDefault(),
			currency,
			price

		).Save(true, true);

		UserPrefs.IncCrystals((uint)offer.crystals, "OFFER", offer.name, offer.crystals);

		// INF_HEALTH and MAX_HEALTH go to HealthPrefs; any other name is matched against a boost
		// type's name, and the first match is incremented.
		foreach (var i in offer.additional)
		{
			if (i.name == "INF_HEALTH")
			{
				HealthPrefs.IncInfiniteHours(i.count);
			}
			else
			if (i.name == "MAX_HEALTH")
			{
				HealthPrefs.IncMax((uint)i.count);
			}
			else
			{
				var boost = Boosts.BoostsConfig.Instance.boostConfigList.Where(j => j.type.ToString() == i.name).Select(j => new BoostPrefs(j.type)).FirstOrDefault();

				boost.IncCount("OFFER", i.count, offer.name);
			}
		}

		Broadcaster.Broadcast("PlayOneShot", "Buy_Shop");

		Broadcaster.Broadcast("Purchased");
	}

	/// <summary>
	/// Closes the waiting dialog and shows the localized failure text with the failure reason
	/// filled in.
	/// </summary>
	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		storeAction = true;
		Confirmation.ShowMessage(string.Format(LEManager.GetLocString("BuyResultAlert/failed"), failureReason.ToString()));

		if (product != null)
		{
		}
	}

	#endregion

	private static Dictionary<string, PricingConnector.OfferTransfer> startedPurchases = new Dictionary<string, PricingConnector.OfferTransfer>();

	private const string PREFS_TRANSACTION_ID = "transactionsId";
}
