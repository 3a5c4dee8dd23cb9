/*
 * Shows a coin count in a Text. Enabling resets the stored count to 0 without updating the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinCollector : MonoBehaviour {

	public Text txt;
 
	int coinCount;

	public int CoinCount {
		get{ return coinCount; }
		set{ 
			coinCount = value;
			txt.text = coinCount.ToString();
		}
	}

	void OnEnable() {
		coinCount = 0;
	}
}
