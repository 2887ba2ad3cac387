/*
 * Plain data record for one store entry, filled by PurchaseManager's InitPurchaseOffers and
 * CreateOffer.
 */
using UnityEngine;

public class PurchaseOffer
{
    public string Id;
    public string Sku;
    public string Title;
    public string Label;
    public string WhatUserPays;
    public string Price;
    public int CoinReward;
    public int Index;
    public PurchaseType PurchaseType;
}
