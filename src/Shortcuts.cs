using UnityEngine;
using UnityEngine.UI;
using Logic;

/// <summary>
/// Holds no behaviour; Awake is empty.
/// </summary>
public class Shortcuts : MonoBehaviour
{
    void Awake()
    {
        
    }

}
