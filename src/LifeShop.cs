/*
 * Writes the refill price into the shop's price label each time the shop is enabled, and hides the
 * buy button when LevelManager.THIS.enableInApps is false.
 */
using UnityEngine;
using UnityEngine.UI;
using HackAttackOffice;


public class LifeShop : MonoBehaviour
{
    /// <summary>
    /// The default of 12 is overridable per instance in the inspector.
    /// </summary>
    public int CostIfRefill = 12;

    void OnEnable()
    {
        
        transform.Find("Image/BuyLife/Price").GetComponent<Text>().text = string.Empty + CostIfRefill;
        if (!LevelManager.THIS.enableInApps)
        {
            transform.Find("Image/BuyLife").gameObject.SetActive(false);
        }
    }


    void Update()
    {

    }
}
