/*
 * On Awake, picks a character-map JSON resource by the current localization set and refills the
 * shared Unidecoder character table with its distinct codes.
 */
using System.Linq;
using UnityEngine;

public class LoaderCmap : MonoBehaviour

{
	string lang = string.Empty;

	[System.Serializable]
	public class groceryData
	{
		public int[] chars;
	}
	void Awake()
	{
		LangChanged();
	}

	void LangChanged()
	{
		string currLang = LocalizationEditor.LEManager.CurrentLocSet;

		if (currLang == lang)
		{
			return;
		}

		lang = currLang;

		if (lang == "kr")
		{
			Load("korean.cmap");
		}
		else
		{
			Load("BRLNSDB.cmap");
		}
	}


	void Load(string file)
	{
		var textAsset = Resources.Load<TextAsset>(file);
		var data = JsonUtility.FromJson<groceryData>(textAsset.text);
		// Duplicate codes are dropped so each is added only once below.
		data.chars = data.chars.Distinct().ToArray();

		// Clearing first leaves only the new map's characters.
		UnidecodeSharpFork.Unidecoder.Chars.Clear();

		foreach (var c in data.chars)
		{
			UnidecodeSharpFork.Unidecoder.Chars.Add(c, true);
		}
		Resources.UnloadAsset(textAsset);

	}

}
