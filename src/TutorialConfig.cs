/*
 * Per-level tutorial assets and the service that shows them. Each asset sits in Resources at
 * "level/tutorial/<level number>" and lists steps keyed by grid page. TutorialService.Init must
 * run first to load the level's asset and drop it if the tutorial is already marked finished by
 * name. StartTutorialIfExist then shows the step for the grid's current page.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Video;

[CreateAssetMenu(fileName = "0", menuName = "Tutorial/Level", order = 1)]
public class TutorialConfig : ValidScriptable {
    [System.Serializable]
    public class Step {
        public int page;
        public string LeKey;
        public VideoClip videoClip;
        /// <summary>
        /// Panel width in UI units, which TutorialWindow uses to size the video frame.
        /// </summary>
        public uint width = 800;
    }

    const string PATH = "level/tutorial";

    public static TutorialConfig GetByLvl(uint lvl) {
        // Level 5 loads "level/tutorial/5"; this returns null when no such asset exists.
        return Resources.Load<TutorialConfig>($"{PATH}/{lvl}");
    }

    public Step[] steps = new Step[0];
}

public static class TutorialService {
    static TutorialConfig config;
    static GridState gridState;

    public static void Init(LevelDescriptor level) {
        config = TutorialConfig.GetByLvl(level.number);
        // Finished state is stored under the asset's name, so renaming an asset resets it.
        if (config != null && new Tutorial.TutorialPrefs(config.name).finished) config = null;
        gridState = GlobalCacheFinder.FindObjectOfType<GridState>();
    }

    /// <summary>
    /// At the level's end the tutorial counts as finished and is not shown again; later calls
    /// return false until Init runs again.
    /// </summary>
    public static void Fin() {
        if (config != null) new Tutorial.TutorialPrefs(config.name).finished = true;
        config = null;
    }

    public static bool StartTutorialIfExist() {
        if (config == null) return false;
        // Only the first step whose page matches the current grid page is shown; no match returns
        // false.
        var cfg = config.steps.Where(a => a.page == gridState.page).FirstOrDefault();
        if (cfg == null) return false;
        UIManager.UI<TutorialWindow>().Show(cfg);
        return true;
    }
}
