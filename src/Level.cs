/*
 * Sets up a level's map button from saved stars. It unlocks and labels the button when the
 * previous level has stars, and shows one star child per star earned.
 */
using UnityEngine;
using UnityEngine.UI;

public class Level : MonoBehaviour
{
    public int number;
    public Text label;
    public GameObject lockimage;

    // Use this for initialization
    void Start()
    {
        if (GlobalGameStateWrapper.GetLevelStars(number - 1) > 0)
        {
            lockimage.SetActive(false);
            label.text = string.Empty + number;
        }

        int numstars = GlobalGameStateWrapper.GetLevelStars(number);
        if (numstars > 0)
        {
            // Stars are matched by child name: two stars enable "Star1" and "Star2". A missing
            // child makes Find return null.
            for (int i = 1; i <= numstars; i++)
            {
                transform.Find("Star" + i).gameObject.SetActive(true);
            }
        }
    }
}
