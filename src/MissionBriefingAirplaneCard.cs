/*
 * Fills one airplane card for the mission briefing: title, thumbnail, recommended badge and
 * exactly one of the fly, soft-currency and IAP buttons. Which button shows depends on whether the
 * user owns the airplane and whether its store item has an IAP id. For unowned airplanes it also
 * shows a discount badge when the offers list holds an entry with the same unique id.
 * OnButtonPress reports the airplane stored by Setup, so Setup must run first.
 */
using System;
using UnityEngine;

public class MissionBriefingAirplaneCard : MonoBehaviour
{
    [SerializeField]
    private UILabel _titleLabel;

    [SerializeField]
    private UITexture _texture;

    [SerializeField]
    private GameObject _recomendedGroup;

    [SerializeField]
    private GameObject _flyButton;

    [SerializeField]
    private GameObject _buySoftButton;

    [SerializeField]
    private GameObject _buyIapButton;

    [SerializeField]
    private UILabel _priceSoftLabel;

    [SerializeField]
    private UILabel _priceIapLabel;

    [SerializeField]
    private GameObject _offer;

    [SerializeField]
    private UILabel _offerPercentage;

    public System.Action<AirplaneData> EventAirplaneSelected;

    private AirplaneData _airplane;

    public void Setup(AirplaneData airplane, AirplaneData recomendedAirplane)
    {
        _airplane = airplane;
        // The badge shows only when this airplane equals the recommended one passed in.
        bool recommended = airplane == recomendedAirplane;
        _titleLabel.text = airplane.Name;
        _recomendedGroup.SetActive(recommended);
        _texture.mainTexture = airplane.Thumbnail2D;
        // An owned airplane (inventory amount above zero) gets only the fly button, with no price
        // or offer badge.
        if (App.User.Inventory[airplane].Amount > 0)
        {
            _offer.SetActive(false);
            _flyButton.SetActive(true);
            _buySoftButton.SetActive(false);
            _buyIapButton.SetActive(false);
        }
        else
        {
            // A non-null IapId selects the real-money button; otherwise the soft-currency price is
            // shown.
            if (airplane.StoreItem.IapId != null)
            {
                _flyButton.SetActive(false);
                _buySoftButton.SetActive(false);
                _buyIapButton.SetActive(true);
                ProductInfo productInfo = App.Store.ProductInfo(airplane.StoreItem, 1);
                // When the store returns no product info, the label shows the localized
                // "PopupButtonGetIt" text instead of a price.
                _priceIapLabel.text = productInfo == null ? Localization.Get("PopupButtonGetIt") : productInfo.Price;
            }
            else
            {
                _flyButton.SetActive(false);
                _buySoftButton.SetActive(true);
                _buyIapButton.SetActive(false);
                _priceSoftLabel.text = airplane.StoreItem.SoftCurrencyCost.ToString();
            }

            AirplaneStoreItem offer = App.Offers.OffersList.Find(delegate (AirplaneStoreItem x) { return x.Item.UniqueId == _airplane.UniqueId; });
            if (offer != null)
            {
                _offer.SetActive(true);
                // The discount fraction becomes a truncated whole percent: 0.255 gives 25 and
                // shows "25%".
                _offerPercentage.text = ((int)(offer.SoftCurrencyDiscount*100)).ToString() + "%";
            }
            else 
            {
                _offer.SetActive(false);
            }
        }
    }

    public void OnButtonPress()
    {
        if (EventAirplaneSelected != null)
        {
            EventAirplaneSelected(_airplane);
        }
    }
}
