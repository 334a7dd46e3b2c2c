/*
 * Appends zero to three dots to the label's starting text, adding one dot per second of real time
 * and then starting over.
 */
using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TextLoadingAnimation : MonoBehaviour
{
    private string text;
    private TextMeshProUGUI tmp;

    private void Start() {
        tmp = GetComponent<TextMeshProUGUI>();
        text = tmp.text;
    }

    private void Update() {
        // Seconds since startup are truncated before the modulo, e.g. 6.7s gives 2 dots, and real
        // time keeps the dots moving when time scale is zero.
        int nbDots = (int) Time.realtimeSinceStartup % 4;

        string nText = text;

        for (int i = 0; i < nbDots; i++)
        {
            nText += ".";
        }

        tmp.text = nText;
    }
}
