/*
 * Shop window that waits for the purchaser to be ready, then lists offers in the container. A
 * short list comes first; the "moar" control reloads the full list. Offer entries come from pools
 * and go back to them when the list is rebuilt. The window closes on the Purchased event, and
 * opening, clicking "more" and buying are each logged with the joined references.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ShopWindow : ShadeWindow
{
	public ShopItem singlePrefab;
	public CompositeShopItem compositePrefab;
	public RectTransform container;
	public Text hardCount;
	public GameObject moar;

	protected override void Awake()
	{
		base.Awake();
		// Subscribes to the Purchased event; the Purchased method below closes the window.
		Broadcaster.Subscribe(gameObject, "Purchased");
	}

	public void Show(params string[] refs)
	{
		gameObject.SetActive(false);
		// When the purchaser is not ready, shows a waiting dialog until it is. If the wait reports
		// success, Show runs again with the same references.
		if (!Purchaser.ready)
		{
			gameObject.SetActive(false);
			UIManager.UI<Waiting>().Show("Waiting/Store", 0f, new WaitUntil(() => Purchaser.ready), res =>
			{
				if (res) Show(refs);
			});
			return;
		}
		// Stored for the open, more and click logs, which join these references with "_".
		Purchaser.reference = refs;
		UpdateOffers(true);


		hardCount.text = UserPrefs.crystals.ToString();
		base.Show();
		new Net.OpLogConnector.ImpressionOpLog("SHOP_OPEN", string.Empty, string.Join("_", Purchaser.reference)).Save();
	}

	private void UpdateOffers(bool isShort)
	{
		// Copies the children to an array first, because releasing or destroying changes the
		// container while it is being walked. Shop entries go back to their pool, and any other
		// child except the "moar" control is destroyed.
		foreach (var c in container.OfType<Transform>().ToArray())
		{
			if (GlobalCacheFinder.GetComponentCached<CompositeShopItem>(c) != null)c.PoolRelease();
			else if (GlobalCacheFinder.GetComponentCached<ShopItem>(c) != null)c.PoolRelease();
			else if (c.gameObject != moar)Destroy(c.gameObject);
		}

		// Starter offers appear only to users who are neither depositors nor onlookers. In the
		// short list, payer offers need a depositor, onlooker offers need an onlooker, and "[ext]"
		// offers are hidden. Offers with more extras come first, then the lower price, then fewer
		// crystals.
		var offers = PricingConnector.pricing.regularOffers
			.Where(i => i.valid)
			.Where(i => !i.tags.Contains("[starter]") || (!UserPrefs.depositor && !UserPrefs.Onlooker))
			.Where(i => !isShort || !i.tags.Contains("[payer]") || UserPrefs.depositor)
			.Where(i => !isShort || !i.tags.Contains("[onlooker]") || UserPrefs.Onlooker)
			.Where(i => !isShort || !i.tags.Contains("[ext]"))
			.OrderBy(i => -i.additional.Length).ThenBy(i => i.priceDecimal).ThenBy(i => i.crystals).ToArray();



		foreach (var i in offers)
		{
			// Offers with extras use the composite prefab; the others use the single one.
			var o = (i.additional.Length > 0 ? compositePrefab : singlePrefab).PoolGetOrCreate<ShopItem>();
			o.Offer = i;
			o.transform.SetParent(container.transform, false);
		}

		moar.SetActive(isShort);
		// Keeps the "more" control after the offers just added.
		moar.transform.SetAsLastSibling();
		container.gameObject.SetActive(false);
		container.gameObject.SetActive(true);
		var h = GlobalCacheFinder.GetComponentCached<CanvasGroup>(gameObject);
		h.interactable = false;
		h.interactable = true;
	}

	public void Moar()
	{
		new Net.OpLogConnector.ImpressionOpLog("SHOP_MORE", string.Empty, string.Join("_", Purchaser.reference)).Save();
		// The full list still drops invalid offers and applies the starter rule.
		UpdateOffers(false);
	}

	private void Purchased()
	{
		Close();
	}
}
