/*
 * Starter-pack screen built from several package cards. Buying through any card hides the screen
 * and may forward the purchase through EventBoughtPack.
 */
using UnityEngine;
using System.Linq;
using System;

public class StarterPackScreen : UIScreen
{
    [SerializeField]
    PackageCard[] packItems = default;

    public Action EventBoughtPack;
    public bool CanShow
    {
        get
        {
            // True only when no card reports its package as owned; an empty packItems array
            // therefore also gives true.
            return !packItems.Any(packCard =>
            {
                return packCard.CheckIfOwned();
            });
        }
    }

    void Awake()
    {
        foreach (var item in packItems) {
            // Handlers run in the order they were added, so Hide runs before BoughtPack.
            item.EventBoughtItem += Hide;
            item.EventBoughtItem += BoughtPack;
        }
    }

    void BoughtPack()
    {
        if (EventBoughtPack != null)
        {
            
            // The purchase is forwarded only while SingleData<UnityCallSDK>.Instance.isPause is
            // true.
            if(!SingleData<UnityCallSDK>.Instance.isPause)
                return;
            EventBoughtPack();
        }
    }


}
