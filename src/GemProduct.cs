/*
 * Serializable data holder pairing a gem count with its price.
 */
using System;

[Serializable]
public class GemProduct
{
    public int count;
    public float price;
}
