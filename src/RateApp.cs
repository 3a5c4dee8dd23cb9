using static Net.OpLogConnector;
using UnityEngine;
using UnityEngine.UI;

public class RateApp : ShadeWindow
{
    private const string RATE_APP_KEY = "rate.app";
    
    [SerializeField]
    private Image[] starsBtn;

    [SerializeField]
    private Animator animForm;

    [SerializeField]
    private InputField feedback;
    
    private int currentStar;

    [SerializeField]
    private Button main;

    /// <summary>
    /// Stored under rate.app with default 0. No method here moves it back below 3 once Show has
    /// run.
    /// </summary>
    private static int state
    {
        get { return ExtPlayerPrefs.GetInt(RATE_APP_KEY, 0); }
        set { ExtPlayerPrefs.SetInt(RATE_APP_KEY, value); }
    }

    public static void FailLevel()
    {
        if (state == 0)
        {
            state = 1;
        }
    }

    public static void WinLevel()
    {
        if (state == 1)
        {
            state = 2;
        }
    }

    public static bool needShow
    {
        get { return state == 2; }
    }

    private static string URL
    {
        get { return "market://details?id=" + Application.identifier; }
    }

    protected override void Awake()
    {
        base.Awake();
        for (int i = 0; i < starsBtn.Length; i++)
        {
            // Copied to a local so each listener captures its own 1-based star number. The loop
            // variable i would be shared by every closure.
            var index = i + 1;

            starsBtn[i].transform.GetComponent<Button>().onClick.AddListener(() => { SetStar(index); });
        }
    }

    public override void Show()
    {
        state = 3;
        
        new ImpressionOpLog("RATE_APP", null, null, null).Save(false, true);
        
        // Resets to zero stars, which also disables the main button until a star is picked.
        SetStar(0);
        // Deactivated before base.Show, which reactivates it.
        gameObject.SetActive(false);
        base.Show();
    }

    public void GotoAppStore()
    {
        // if user has select 3 or less star -> show form;
        if (currentStar < 4 && !animForm.GetBool("showForm"))
        {
            animForm.SetBool("showForm", true);
        }
        // if user has write feedback -> close menu;
        else if (animForm.GetBool("showForm") && currentStar < 4)
        {
            // Reached on a second press with 1–3 stars while the form is shown: the typed feedback
            // and the rating are logged before closing.
            new RateOpLog(feedback.text, currentStar).Save(true, true);
            UserPrefs.ratedApp = true;
            Close();
        }
        // show App Market;
        else
        {
            UserPrefs.ratedApp = true;
            // Only ratings of 4 or more stars reach this branch. The rating is logged after the
            // store URL is opened.
            Application.OpenURL(URL);
            new RateOpLog(feedback.text, currentStar).Save(true, true);
            Close();
        }
    }

    public void SetStar(int index)
    {
        currentStar = index;
        // With zero stars the confirm button stays disabled.
        main.interactable = currentStar > 0;
        for (int i = 0; i < starsBtn.Length; i++)
        {
            // Example: index 3 with five images makes images 0–2 opaque and images 3–4 fully
            // transparent.
            starsBtn[i].color = i < currentStar ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0);
        }
    }

    public override void Close()
    {
        // A dismissal with no star chosen is still logged, as a zero rating. Closes from
        // GotoAppStore normally have at least one star, because they were already logged there.
        if (currentStar == 0)
        {
            new RateOpLog(feedback.text, currentStar).Save(true, true);
        }
        // Reset on every close, whatever the outcome.
        UserPrefs.ratedAppCount = 0;
        base.Close();
    }
}
