/*
 * Keeps a show counter for each splash number under a "splash." plus number key.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class SplashPrefs
{
    private int _number;
    private readonly string PREFIX;
    private const string PREFIX_KEY = "splash.";
    private const string COUNT = ".countShow";

    public SplashPrefs(int number)
    {
        _number = number;
        PREFIX = PREFIX_KEY + number.ToString();
    }

    public int countShow
    {
        // Reads 1 when never written.
        get { return ExtPlayerPrefs.GetInt( PREFIX + COUNT, 1 ); }
        set { ExtPlayerPrefs.SetInt( PREFIX + COUNT, value ); }
    }
}
