/*
 * Loads avatar textures for a list of URLs, shows a bundled default at once, then swaps in the
 * downloaded image. Remote URLs go into a queue owned by one persistent loader object. Its Start
 * coroutine downloads the queued URLs one at a time and spaces requests at least 0.1 seconds
 * apart. Results land in a static cache of up to 100 entries, ordered least recent first.
 * Suppliers that ask for a URL already queued attach their callbacks to the queued supplier, so
 * the URL is fetched once and every caller is notified.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AvatarLoader : MonoBehaviour
{
	public const int DEFAULT_AVATAR_COUNT = 6;

	public const string LOCAL_PREFIX = "https://localhost/";
	
	private const float MIN_DELAY = 0.1f;
	private const int CACHE_SIZE = 100;

	/// <summary>
	/// Shared by all suppliers and kept in recency order: a hit is moved to the end and overflow is
	/// trimmed from index 0.
	/// </summary>
	private static readonly List<CacheEntry> cache = new List<CacheEntry >();
	private static Texture2D[] _defaultAvatars = null;
	private static AvatarLoader _instance = null;

	private readonly List<AvatarSupplier> fetchQueue = new List<AvatarSupplier>();

	public class CacheEntry
	{
		public string url;
		public Texture2D tex;
	}

	public class AvatarSupplier
	{
		public readonly string url;
		private readonly Texture2D defTex;
		private readonly List<AvatarSupplier> fetchQueue;

		public AvatarSupplier(string url, Texture2D initial, List<AvatarSupplier> fetchQueue)
		{
			defTex = initial;
			this.fetchQueue = fetchQueue;
			this.url = url;
		}

		event Action<Texture2D> evt;

		/// <summary>
		/// Calls the callback with the default texture first, then again with the cached texture if
		/// there is one. Otherwise it subscribes to the queued supplier for the same URL, queuing
		/// this one if none exists. Local suppliers have a null URL or queue, so they stop after
		/// the default.
		/// </summary>
		public void SetSpriteSetup(Action<Texture2D> a)
		{
			a(defTex);
			if (string.IsNullOrEmpty(url) || fetchQueue == null) return;
			var c = cache.FirstOrDefault(i => i.url == url);
			if (c != null)
			{
				cache.Remove(c);
				cache.Add(c);
				a(c.tex);
				return;
			}

			// Wraps the callback so an exception in one subscriber cannot stop the other
			// subscribers from being invoked.
			Action<Texture2D> cb = (t) =>
			{
				try
				{
					a(t);
				}
				catch (Exception)
				{
					// ignored
				}
			};

			var tsk = fetchQueue.FirstOrDefault(i => i.url == url);
			if (tsk == null)
			{
				tsk = this;
				fetchQueue.Add(this);
			}
			tsk.evt += cb;
		}

		public void SetTexture(Texture2D change)
		{
			// On a hit the entry is only moved to the end and its stored texture is kept, but
			// subscribers still receive the texture passed in.
			var c = cache.FirstOrDefault(i => i.url == url);
			if (c != null)
			{
				cache.Remove(c);
				cache.Add(c);
			}
			else
			{
				cache.Add(new CacheEntry
				{
					url = url,
					tex = change
				});
				while (cache.Count > CACHE_SIZE) cache.RemoveAt(0);
			}

			if (evt != null)
				evt(change);
			// Clearing the event means callbacks fire once, and the supplier can be queued again
			// without delivering twice.
			evt = null;
		}
	}

	static Texture2D[] defaultAvatars
	{
		get
		{
			if (_defaultAvatars == null)
			{
				_defaultAvatars = new Texture2D[DEFAULT_AVATAR_COUNT];
				for (int i = 0; i < _defaultAvatars.Length; i++)
				{
					_defaultAvatars[i] = Resources.Load<Texture2D>("avatars/" + i);
				}
			}
			return _defaultAvatars;
		}
	}

	/// <summary>
	/// 	Запрос аватаров по соответствующим спискам урлов и id.
	/// </summary>
	/// <returns>The fetch list.</returns>
	/// <param name="urls">Urls.</param>
	/// <param name="ids">Identifiers.</param>
	public static AvatarSupplier[] Fetch(string[] urls, long[] ids)
	{
		// Pairs the arrays by index, so ids needs at least as many elements as urls.
		return Enumerable.Range(0, urls.Length).Select(i => Fetch(urls[i], ids[i])).ToArray();
	}

	/// <summary>
	/// 	Запрос аватара по урлу и id.
	/// </summary>
	/// <returns>The avatar supplier.</returns>
	/// <param name="url">Url.</param>
	/// <param name="id">Identifier.</param>
	public static AvatarSupplier Fetch(string url, long id)
	{
		// Handles a null or empty URL and URLs with the local prefix. The text after the prefix is
		// parsed as an avatar number. A null URL throws inside the try and a non-numeric suffix
		// fails to parse, and in both cases id is kept.
		if (string.IsNullOrEmpty(url) || url.StartsWith(LOCAL_PREFIX))
		{
			var lid = id;
			try
			{
				lid = Int64.Parse(url.Substring(LOCAL_PREFIX.Length));
			}
			catch
			{
				// ignored
			}
			return new AvatarSupplier(null, FetchDefault(lid), null);
		}
		// Accessing instance creates the loader on first use, which starts the download loop.
		return new AvatarSupplier(url, FetchDefault(id), instance.fetchQueue);
	}

	/// <summary>
	/// 	Запрос аватара по умолчанию
	/// </summary>
	/// <returns>The default.</returns>
	/// <param name="num">Number.</param>
	public static Texture2D FetchDefault(long num)
	{
		// Wraps any number into 0 to 5; for example 14 gives 14 % 6 = 2, which loads "avatars/2".
		num = Mathf.Abs((int) num) % DEFAULT_AVATAR_COUNT;
		return defaultAvatars[num];
	}

	static AvatarLoader instance
	{
		get
		{
			if (_instance == null)
			{
				var go = new GameObject("AvatarLoader");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<AvatarLoader>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Takes the head of the queue and keeps it there while downloading, so suppliers that ask for
	/// the same URL meanwhile attach to it. Only a response with status 200 updates the cache and
	/// the callbacks.
	/// </summary>
	private IEnumerator Start()
	{
		while (true)
		{
			yield return new WaitUntil(()=>fetchQueue.Count>0);
			var started = DateTime.Now;
			var task = fetchQueue[0];
			WWW www = null;
			try
			{
				www = new WWW(task.url);
			}
			catch
			{
				continue;
			}
			
			yield return www;
			try
			{
				if (www.GetStatusCode() == 200)
				{
					task.SetTexture(www.texture);
				}
			}
			catch
			{
				// ignored
			}
			www.Dispose();
			fetchQueue.Remove(task);
			// If a request took 0.03 seconds, the loop waits the remaining 0.07, which limits it
			// to about ten requests per second.
			var delay = MIN_DELAY - (float)(DateTime.Now - started).TotalSeconds;
			if (delay > 0)
				yield return new WaitForSeconds(delay);
		}
	}
}


public static class Texture2DExtension
{
	public static Sprite MkSprite(this Texture2D texture, float size = 1f)
	{
		if (texture == null) return null;
		var maxSize = Mathf.Max(texture.width, texture.height);
		// Pixels per unit are the longer side divided by size, so a 256×128 texture with size 1
		// gives 256 and becomes a 1×0.5 unit sprite with a centred pivot.
		return Sprite.Create(texture, new Rect(new Vector2(), new Vector2(texture.width, texture.height)), new Vector2(0.5f, 0.5f), maxSize / size);
	}
}
