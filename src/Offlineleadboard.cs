/*
 * Shows the saved score of the last opened level in the Slot/Score label while enabled, and clears
 * the text when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Offlineleadboard : MonoBehaviour
{
    Text label;

    void OnEnable()
    {
        // Found on each enable and cached, so OnDisable reuses the same label.
        label = transform.Find("Slot").Find("Score").GetComponent<Text>();
        int ind = GlobalGameStateWrapper.LastOpenedLevelIndex;
        int scores = GlobalGameStateWrapper.GetLevelScore(ind);

        label.text = scores.ToString();
    }


    void OnDisable()
    {
        label.text = string.Empty;
    }
}
