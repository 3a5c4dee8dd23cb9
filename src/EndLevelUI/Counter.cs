/*
 * Animates the number shown in the attached Text toward the target value, moving it by two per
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EndLevelUI
{
    public class Counter : MonoBehaviour
    {
        public int value;
        private Text text;

        public int current { get; set; }

        private void Awake()
        {
            text = GetComponent<Text>();
        }

        private void Update()
        {
            if (value != current)
            {
                current += current < value ? 2 : -2;
                // Snaps once it is within two, so odd gaps still land exactly; for example, going
                // from 0 toward 5 shows 2, 4, then 5.
                if (Mathf.Abs(value - current) < 2)
                {
                    current = value;
                }

                text.text = current.ToString();
            }
        }
    }
}
