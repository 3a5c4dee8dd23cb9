/*
 * Persists whether a named tutorial is finished, under a key of "tutorial." plus the name.
 */
namespace Tutorial
{
    public class TutorialPrefs
    {
        [UnityEngine.SerializeField]
        private string _name;
        private readonly string PREFIX;
        private const string TUTORIAL_PREFIX_KEY = "tutorial.";
        private const string TUTORIAL_FINISHED_SUFFIX = ".finished";

        public TutorialPrefs(string name)
        {
            _name = name;
            PREFIX = TUTORIAL_PREFIX_KEY + name;
        }

        public string name
        {
            get { return _name; }
        }

        public bool finished
        {
            // Stored as 1 or 0; an unset key reads as not finished.
            get { return ExtPlayerPrefs.GetInt( PREFIX + TUTORIAL_FINISHED_SUFFIX, 0 ) == 1; }
            set { ExtPlayerPrefs.SetInt( PREFIX + TUTORIAL_FINISHED_SUFFIX, value ? 1 : 0 ); }
        }
    }
}
