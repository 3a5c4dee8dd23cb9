/*
 * Builds a lazily cached array of bot users, one for each entry in the fixed name list. Each bot
 * gets its name and an avatar fetched with its position in the list as the index.
 */
using System.Linq;
using UnityEngine;

public static class BotList
{
    private readonly static string[] names = new[] {"Abraham", "Arlie", "Alex", "Ben", "Brice", "Burt", "Chuck", "Curt", "Cedrick", "Garry", "Kenny", "Marcel", "Nicolas", "Oscar", "Porter", "Rich", "Sang", "Tyrell", "John Snow", "Zack", "Oliver", "Sol", "Heisenberg", "Amanda", "Brittni", "Cher", "Debora", "Ela", "Fiona", "Gladys", "Helga", "Irma", "Jennifer", "Kimberly", "Lea", "Marlyn", "Nikole", "Olive", "Polly", "Rita", "Silvia", "Sandra", "Ursula", "Valeria", "Violeta", "Walter"};

    /// <summary>
    /// Stays null until the first read of bots; later reads return the same array.
    /// </summary>
    private static GameUser[] _bots = null;

    public static GameUser[] bots
    {
        get
        {
            if (_bots == null)
            {
                // Captured counter: ToArray runs the Select in list order, so the first name gets
                // avatar index 0, the second index 1, and so on.
                long l = 0;
                _bots = names.Select(n =>
                {
                    var u = new GameUser();
                    u.name = n;
                    u.avatar = AvatarLoader.Fetch(null, l);
                    l++;
                    return u;
                }).ToArray();
            }

            return _bots;
        }
    }
}
