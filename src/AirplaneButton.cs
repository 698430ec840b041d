/*
 * Shows one airplane as a selectable store tile. Setup stores the airplane and its recommended
 * flag, then Refresh reads the user's inventory to set the owned marker, lottery icon, powerup
 * thumbnail and discount badge. Pointer callbacks raise EventAirplaneSelected and EventPress, and
 * SetSelected recolours the backgrounds when the given plane is this tile's plane. The press
 * handlers, SetSelected and UpdateOffer act only while SingleData<UnityCallSDK>.Instance.isPause
 * is true. Setup must run before Refresh or any handler, since they all dereference _airplane.
 */
using System;
using UnityEngine;

public class AirplaneButton : MonoBehaviour
{
    [SerializeField]
    private UILabel _titleLabel;

    [SerializeField]
    private UITexture _texture;

    [SerializeField]
    private GameObject _ownedGroup;

    [SerializeField]
    private GameObject _offer;

    [SerializeField]
    private UILabel _offerLabel;

    [SerializeField]
    private GameObject _recommended;

    [SerializeField]
    private Color _bgSelected;

    [SerializeField]
    private Color _labelBgSelected;

    [SerializeField]
    private UISprite _bgSprite;

    [SerializeField]
    private UISprite _labelBgSprite;

    [SerializeField]
    private GameObject _powerupThumbnail;

    [SerializeField]
    private GameObject _lotteryIcon;

    /// <summary>
    /// Invoked by OnClick with this tile's airplane, only when it has a subscriber and the isPause
    /// flag is true.
    /// </summary>
    public Action<AirplaneData> EventAirplaneSelected;

    public Action EventPress;

    private AirplaneData _airplane;

    public void Setup(AirplaneData airplane, bool recommended)
    {
        _airplane = airplane;

        _recommended.SetActive(recommended);
        UpdateOffer();
        Refresh();
    }

    public void Refresh()
    {
        _titleLabel.text = _airplane.Name;
        // Ownership means an inventory amount above zero; zero or less hides the owned group.
        _ownedGroup.SetActive(App.User.Inventory[_airplane].Amount > 0);
        _texture.mainTexture = _airplane.Thumbnail2D;

        if (_airplane.LotteryReward)
        {
            _lotteryIcon.SetActive(true);
            // The icon stays visible for every lottery-reward plane, but its button responds only
            // while the plane is not owned.
            _lotteryIcon.GetComponent<UIButton>().enabled = App.User.Inventory[_airplane].Amount <= 0;
        }
        else
        {
            _lotteryIcon.SetActive(false);
        }

        if (_airplane.PowerupData != null)
        {
            _powerupThumbnail.SetActive(true);
            _powerupThumbnail.GetComponent<UITexture>().mainTexture = _airplane.PowerupData.Thumbnail;
            // The thumbnail's button is disabled once the powerup is unlocked, so only a locked
            // powerup can be pressed.
            _powerupThumbnail.GetComponent<UIButton>().enabled = !_airplane.PowerupData.HasUnlocked;
        }
        else
        {
            _powerupThumbnail.SetActive(false);
        }

        UpdateOffer();
    }

    public void PowerupThumbnailPressed()
    {
		// Rechecks the locked state itself, so the popup appears only for a locked powerup even if
		// this is called some other way.
		if (_airplane.PowerupData != null && !_airplane.PowerupData.HasUnlocked && SingleData<UnityCallSDK>.Instance.isPause)
        {
            // Looks up the ScreenController on every press; with none in the scene the result is
            // null and the GetScreen call throws.
            var infoPopup = UnityEngine.Object.FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
            infoPopup.Show();
            infoPopup.Setup(Localization.Get("PowerUpPopUpTitle"), Localization.Get("PowerUpPopUpMsg"), "Ok");
        }
    }

    public void LotteryIconPressed()
    {
        if (App.User.Inventory[_airplane].Amount <= 0 && SingleData<UnityCallSDK>.Instance.isPause)
        {
            var infoPopup = UnityEngine.Object.FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
            infoPopup.Show();
            infoPopup.Setup(Localization.Get("LotteryPopUpTitle"), Localization.Get("LotteryPopUpMsg"), "Ok");
        }
    }

    public void SetSelected(AirplaneData plane)
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        // Compares references, so only the tile holding this exact AirplaneData gets the selected
        // colours and every other tile goes back to white.
        if (plane == _airplane)
        {
            _bgSprite.color = _bgSelected;
            _labelBgSprite.color = _labelBgSelected;
        }
        else
        {
            _bgSprite.color = Color.white;
            _labelBgSprite.color = Color.white;
        }
    }

    public void OnClick()
    {
        if (EventAirplaneSelected != null && SingleData<UnityCallSDK>.Instance.isPause)
            EventAirplaneSelected(_airplane);
    }

    /// <summary>
    /// The pressed value is not checked, so EventPress fires on every OnPress call, whether it is
    /// true or false.
    /// </summary>
    private void OnPress(bool pressed)
    {
        if (EventPress != null && SingleData<UnityCallSDK>.Instance.isPause)
            EventPress();
    }

    private void UpdateOffer()
    {
        if (!SingleData<UnityCallSDK>.Instance.isPause)
            return;

        // Matches offers by UniqueId; when Find finds nothing, offer is null and the condition
        // below hides the badge.
        AirplaneStoreItem offer = App.Offers.OffersList.Find(x => x.Item.UniqueId == _airplane.UniqueId);
        if (offer && App.User.Inventory[_airplane].Amount <= 0)
        {
            _offer.SetActive(true);
            // The discount fraction becomes a whole percent by truncation: 0.25 gives "25%" and
            // 0.199 gives "19%".
            _offerLabel.text = ((int)(offer.SoftCurrencyDiscount * 100)).ToString() + "%";
        }
        else
        {
            _offer.SetActive(false);
        }
    }
}
