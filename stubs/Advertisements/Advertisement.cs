// Stand-in for Unity Ads (UnityEngine.Advertisements): the service starts, but no ad is ever ready to show.
using System;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId)
        {
            isInitialized = true;
            Console.WriteLine("ads: service started for " + gameId + "; no ad will be shown");
        }
    }
}
