/*
 * Button that builds its panel from prefab under the parent SidePanel's panelRoot on the first
 * click, keeps it for later clicks, and asks that SidePanel to activate it.
 */
using UnityEngine;
using UnityEngine.UI;

public class NavButton : MonoBehaviour
{
    public GameObject panel;
    public GameObject prefab;

    public void Awake()
    {
        GetComponent<Button>().onClick.AddListener(Click);
    }

    public void Click()
    {
        if (panel == null)
        {
            panel = Instantiate(prefab, GetComponentInParent<SidePanel>().panelRoot);
        }
        GetComponentInParent<SidePanel>().Activate(panel);
    }

}
