// Stands in for the mygame plug-in's DataLoader: the booster data that the game reads. Here it is
// how many pooled rockets each booster keeps ready (a missile booster fires at most five at once).
using System.Collections.Generic;

namespace mygame
{
    public static class DataLoader
    {
        public static readonly Dictionary<string, int> BoostersMap = new Dictionary<string, int>
        {
            { "bomb", 5 }
        };
    }
}
