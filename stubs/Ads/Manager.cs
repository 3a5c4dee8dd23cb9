// Stand-in for the game's ad manager (Ads.Manager), which src calls but does not contain: starts the ad service once.
using UnityEngine;
using UnityEngine.Advertisements;

namespace Ads
{
    public static class Manager
    {
        public static void Init()
        {
            if (!Advertisement.isInitialized) Advertisement.Initialize(Application.identifier);
        }
    }
}
