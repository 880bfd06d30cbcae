/*
 * Labels a map level with the number taken from its grandparent's name, so "Level7" shows "7".
 */
using UnityEngine;
using UnityEngine.UI;

public class MapLevelNumber : MonoBehaviour
{

    void Start()
    {
        // int.Parse throws a FormatException if the rest of the name is not an integer.
        int num = int.Parse(transform.parent.parent.name.Replace("Level", string.Empty));
        GetComponent<Text>().text = string.Empty + num;
    }

    void Update()
    {

    }
}
