/*
 * Component whose Start and Update are empty, so it adds no behaviour.
 */
using UnityEngine;

public class AllGroupUI : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
