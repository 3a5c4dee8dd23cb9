/*
 * Component whose empty Awake adds no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class Shortcuts : MonoBehaviour
{
    void Awake()
    {
        
    }

}
