/*
 * Mission-failure offer screen. ShowOffer picks the first airplane of the selected mission that
 * has an IAP id and is not in the inventory, fills in the title and image, requests its bundle if
 * needed and shows itself; when no airplane qualifies, the screen stays hidden. Buy sends that
 * airplane's store item to App.Store and, on success, raises EventBought only if the bundle is
 * ready, then hides.
 */
using System;
using UnityEngine;

public class AirplaneOffer : UIScreen
{
	[SerializeField]
	private UILabel _title;

	[SerializeField]
	private UITexture _image;

	private AirplaneData _offerAirplane;

	public Action EventBought;

    public void ShowOffer()
    {
        var currentMission = App.User.Regions.SelectedLevel as MissionData;

        AirplaneData toOffer = null;
        foreach (var airplane in currentMission.MissionAirplanes)
        {
            if (airplane.StoreItem.IapId != null && !App.User.Inventory.Contains(airplane))
            {
                toOffer = airplane;
                break;
            }
        }

        if (toOffer != null)
        {
            _offerAirplane = toOffer;
            _image.mainTexture = _offerAirplane.Thumbnail2D;
            _title.text = string.Format(Localization.Get("MissionFailOfferDesc"), _offerAirplane.Name);
            if (!toOffer.IsReady)
            {
                toOffer.Request();
            }

            Show();
        }
    }

	/// <summary>
	/// Uses the airplane chosen by ShowOffer, so ShowOffer must have found one first.
	/// </summary>
	public void Buy()
	{
        App.Store.Buy(_offerAirplane.StoreItem, (Store.BuyResult result) =>
        {
                // Unity's overloaded equality makes this true once the screen is destroyed, so a
                // late purchase callback returns without touching it.
                if (this == null)
                {
                    return;
                }

				if (result == Store.BuyResult.Succeeded)
				{
                    if (EventBought != null && _offerAirplane.IsReady)
					{
						EventBought();
					}

					Hide();
				}
			});
	}
}
