/*
 * Side menu whose navigationButtons and closeButtons are matched by index, so closeButtons needs
 * at least as many entries. Activate opens the menu, shows only the given panel and swaps which
 * buttons are visible. The Start loop waits until the menu is closed and the Animator reaches
 * Closed, then hides every created panel and restores the buttons. Close clears the open flag by
 * rerunning Awake.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SidePanel : MonoBehaviour
{
    public NavButton[] navigationButtons;
    public Button[] closeButtons;

    public RectTransform panelRoot;

    private Animator anim;

    public bool opened => anim.GetBool("open");

    public void Awake()
    {
        anim = GetComponent<Animator>();
        anim.SetBool("open", false);
    }

    void SetButtonState(Component c, bool state)
    {
        c.GetComponent<Button>().enabled = state;
        // A disabled button is also made fully transparent and stops taking raycasts.
        c.GetComponent<Image>().color = new Color(1, 1, 1, (state) ? 1 : 0);
        c.GetComponent<Image>().raycastTarget = state;
    }

    public void OpenPanel(string name)
    {
        // Matches by GameObject name; an unknown name does nothing.
        var item = navigationButtons.Where(i => i.name == name).FirstOrDefault();
        if (item != null)
        {
            item.Click();
        }
    }

    public void Activate(GameObject panel)
    {
        anim.SetBool("open", true);

        for (int i = 0; i < navigationButtons.Length; ++i)
        {
            NavButton nb = navigationButtons[i];
            // Buttons whose panel was never created are skipped and keep their current state.
            if (nb.panel == null)
            {
                continue;
            }
            nb.panel.SetActive(nb.panel == panel);
            SetButtonState(nb, nb.panel != panel);
            SetButtonState(closeButtons[i], nb.panel == panel);
        }
        transform.SetAsLastSibling();
    }

    IEnumerator Start()
    {
        while (true)
        {
            // Waits until the menu is closed, resets it, then waits until it reopens, so the reset
            // runs once per close.
            yield return new WaitUntil(() => !anim.GetBool("open") && anim.GetCurrentAnimatorStateInfo(0).IsName("Closed"));
            for (int i = 0; i < navigationButtons.Length; ++i)
            {
                NavButton nb = navigationButtons[i];
                if (nb == null)
                {
                    continue;
                }
                if (nb.panel != null)
                {
                    nb.panel.SetActive(false);
                }
                SetButtonState(nb, true);
                SetButtonState(closeButtons[i], false);
            }
            yield return new WaitWhile(() => !anim.GetBool("open") && anim.GetCurrentAnimatorStateInfo(0).IsName("Closed"));
        }
    }

    public void Close()
    {
        // Awake fetches the Animator again and sets open to false.
        Awake();
    }

    public void OpenSettings()
    {
        UIManager.UI<SettingPanel>().Show();
    }

}
