/*
 * The first instance runs the ads and level warm-up once and then removes only this component. Any
 * later instance destroys its whole GameObject.
 */
using UnityEngine;

public class Initializer : MonoBehaviour
{
    private static bool initialized = false;
    
	void Awake ()
    {
        if (initialized)
        {
            Destroy(gameObject);
            return;
        }
        initialized = true;
        Ads.Manager.Init();
        LevelDescriptor.WarmingUp();
        Destroy(this);
	}
}
