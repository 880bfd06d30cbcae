/*
 * Serializable data for a boost product, editable in the Unity inspector as a field.
 */
using UnityEngine;

[System.Serializable]
public class BoostProduct
{
    public Sprite icon;
    public string description;
    public int[] count;
    public int[] GemPrices;
}
