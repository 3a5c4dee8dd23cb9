using UnityEngine;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// Key-value store kept in memory and mirrored to an append-only log: "+\tkey\tvalue" sets,
/// "-\tkey" removes, and both fields are Regex-escaped.
/// </summary>
public class CustomPrefs : MonoBehaviour
{
    private const string LOG_FILE = "/customPrefsLog.txt";
    private const string LOG_FILE_OLD = "/customPrefsLogOld.txt";   // if export process will crashed, then we backup prefs(old-style log copy) on device
    private const string SET_OPERATOR = "+";
    private const string RM_OPERATOR = "-";
    private const string SEPARATOR = "\t";
    private static readonly string[] SEPARATOR_ARR = { SEPARATOR };

    private static TextWriter log;
    private static Dictionary<string, System.Object> cache = new Dictionary<string, object>();

    static CustomPrefs()
    {
        // recover from old backup 
        if (File.Exists(Application.persistentDataPath + LOG_FILE_OLD))
        {
            if (File.Exists(Application.persistentDataPath + LOG_FILE))
                File.Delete(Application.persistentDataPath + LOG_FILE);
            File.Move(Application.persistentDataPath + LOG_FILE_OLD, Application.persistentDataPath + LOG_FILE);
        }


        try
        {
            using (StreamReader logReader = new StreamReader(Application.persistentDataPath + LOG_FILE))
            {
                while (!logReader.EndOfStream)
                {
                    string cmd = logReader.ReadLine();
                    if (string.IsNullOrEmpty(cmd))
                        continue;

                    try
                    {
                        // Escaping keeps tabs inside keys and values from being read as
                        // separators.
                        string[] cmdSplit = cmd.Split(SEPARATOR_ARR, StringSplitOptions.None);
                        // Later lines win, so replaying the log rebuilds the last state; bad lines
                        // are skipped.
                        if (cmdSplit[0].Equals(SET_OPERATOR))
                            cache[Regex.Unescape(cmdSplit[1])] = Regex.Unescape(cmdSplit[2]);
                        else if (cmdSplit[0].Equals(RM_OPERATOR))
                            cache.Remove(Regex.Unescape(cmdSplit[1]));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        catch (Exception)
        {
        }


        // Try open log file for write (close it on process termination)
        log = new StreamWriter(Application.persistentDataPath + LOG_FILE, true);
        // Ends any half-written last line so the next command starts on its own line.
        log.WriteLine();        // Добавляем пустую строчку для того чтобы была уверенность что предыдущая команда установки закончилась

        // Первая компактизация!
        Compact();
    }

    // Close log on process termination
    void OnApplicationQuit()
    {
        if (log != null)
        {
            log.Close();
            log = null;
        }
    }

    public static void Set<T>(string key, T data)
    {
        // == compares references here, so value types are boxed and never equal; almost every Set
        // writes a line.
        if (cache.ContainsKey(key) && cache[key] == (System.Object)data)
            return;

        // Values are stored as ToString text, and after a restart they come back as strings.
        log.WriteLine(SET_OPERATOR + SEPARATOR + Regex.Escape(key) + SEPARATOR + Regex.Escape(data.ToString()));
        cache[key] = data;

        NeedFlush();
    }

    /// <summary>
    /// Writes are flushed once per frame in LateUpdate rather than on every call; outside play mode
    /// nothing is scheduled.
    /// </summary>
    private static void NeedFlush()
    {
        if (Application.isPlaying)
            Instance.needFlush = true;
    }

    public static void Rm(string key)
    {
        if (!cache.ContainsKey(key))
        {
            return;
        }

        cache.Remove(key);
        log.WriteLine(RM_OPERATOR + SEPARATOR + Regex.Escape(key));
        cache.Remove(key);

        NeedFlush();
    }

    public static void RmAll()
    {
        foreach (var key in cache.Keys.ToList())
        {
            Rm(key);
        }
    }

    public static bool HasKey(string key)
    {
        return cache.ContainsKey(key);
    }

    /// <summary>
    /// Values read back from the log are strings, parsed on first Get as float, int, long or any
    /// other convertible type and cached as that type.
    /// </summary>
    public static T Get<T>(string key, T def)
    {
        System.Object res = def;
        if (cache.TryGetValue(key, out res))
        {
            if (res.GetType() != typeof(T) && res is string)
            {
                if (typeof (T) == typeof (float))
                    res = float.Parse((string) res);
                else if (typeof(T) == typeof(int))
                    res = int.Parse((string)res);
                else if (typeof(T) == typeof(long))
                    res = long.Parse((string)res);
                else
                    res = Convert.ChangeType(res, typeof(T));

                cache[key] = res;
            }

            // Can throw if the stored type does not match T.
            return (T) res;
        }

        return def;
    }

    public static void Flush()
    {
        log.Flush();
    }

    // Либо удалит неактуальную информацию из лога, либо просто скопирует его. Использовать редко.
    public static void Compact()
    {
        // Compaction is skipped while an old file exists, so the backup is never overwritten.
        if (File.Exists(Application.persistentDataPath + LOG_FILE_OLD))
            return;     // Старый ещё не обработан, компактизировать рано

        try
        {
            log.Close();

            // The full old log is kept until the compacted file is complete; a crash in between is
            // recovered at startup.
            File.Move(Application.persistentDataPath + LOG_FILE, Application.persistentDataPath + LOG_FILE_OLD);

            using (log = new StreamWriter(Application.persistentDataPath + LOG_FILE))
            {
                foreach (KeyValuePair<string, object> pair in cache)
                {
                    // Writes one set line per cached key, so removals and overwritten values drop
                    // out.
                    log.WriteLine(SET_OPERATOR + SEPARATOR + Regex.Escape(pair.Key) + SEPARATOR + Regex.Escape(pair.Value.ToString()));
                }
            }

            File.Delete(Application.persistentDataPath + LOG_FILE_OLD);

            // И заюзам обратно этот чертов файл, иначе ниодна имеено неудавшаяся команда не запишется в лог
            log = new StreamWriter(Application.persistentDataPath + LOG_FILE, true);
            log.WriteLine();        // Добавляем пустую строчку для того чтобы была уверенность что предыдущая команда установки закончилась
        }
        catch (Exception)
        {
            // Any failure quits the app rather than going on with a closed or missing log.
            Application.Quit();
        }
    }

#region Flush mechanism

    static CustomPrefs instance;

    static CustomPrefs Instance
    {
        get
        {
            if ( instance == null )
            {
                GameObject GO = new GameObject("Custom Prefs Savior");
                DontDestroyOnLoad( GO );
                instance = GO.AddComponent<CustomPrefs>( );
            }

            return instance;
        }
    }

    bool needFlush;
    void LateUpdate()
    {
        if (needFlush)
        {
            needFlush = false;
            Flush();
        }
    }

#endregion

    /// <summary>
    /// Compacts on pause, since the app may be killed while paused.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        if ( pause )
            Compact();
    }
}
