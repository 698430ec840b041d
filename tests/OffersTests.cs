/*
 * Exercises the coin offers and prize screens on a booted App. Resume broadcasts
 * OnApplicationPause(false) and SixHoursPass back-dates the saved offer start, which lets the
 * offer list be rebuilt; other tests set progress and PlayerPrefs counters so
 * MissionSelectController opens the one-time offer or the roulette by itself. The tests then press
 * the screens' buttons and check coins, inventory and PlayerPrefs, and some restart and boot again
 * to check what was saved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static Tests.MissionSelectTests;

namespace Tests
{
	/// <summary>
	/// Plane offers, the one-time offer, the lottery, the roulette and free coins, on the App prefab and the
	/// region-select scene's screens, with the store items, airplanes and lottery rewards of
	/// src/Resources.
	/// </summary>
	public class OffersTests : GameTest
	{
		static AirplaneData Plane(string name)
		{
			return Resources.Load<AirplaneData>("Data/Airplanes/" + name);
		}

		static void Resume()
		{
			// Sent to every object, as when the app comes back from the background.
			Runner.Broadcast("OnApplicationPause", false);
		}

		/// <summary>The offer set as if it was made six hours ago.</summary>
		static void SixHoursPass()
		{
			// The start time is written in round-trip format, in UTC.
			PlayerPrefs.SetString("OfferStartTime", DateTime.UtcNow.AddHours(-6).ToString("o"));
		}

		[Fact]
		public void OffersAreUnownedPlanesInThePriceWindowKeptForSixHours()
		{
			BootApp();
			App.User.Regions[1].Unlock();
			// The sea plane costs 5000 at 25 % off, 3750: only 750 above 3000 coins, under the window's 1000.
			App.User.SoftCurrency = 3000;
			SixHoursPass();
			Resume();
			Assert.Empty(App.Offers.OffersList);

			// 2000 coins, but without back-dating the offer set chosen at the last resume is kept,
			// so it stays empty.
			App.User.SoftCurrency = 2000;
			Resume();
			Assert.Empty(App.Offers.OffersList);

			// Now 3750 is 1750 above 2000, over the window's 1000, so the sea plane is offered at
			// its reduced cost.
			SixHoursPass();
			Resume();
			var offer = Assert.Single(App.Offers.OffersList);
			Assert.Same(Plane("SeaPlane"), offer.Item);
			Assert.True(offer.IsOffer);
			Assert.Equal(3750, offer.SoftCurrencyCost);

			// Within the six hours the offer stays even when the player can no longer afford it.
			App.User.SoftCurrency = 0;
			Resume();
			Assert.Single(App.Offers.OffersList);

			// Once the plane is owned the next rebuild drops it, and its store item is no longer
			// marked as an offer.
			App.User.Inventory.Add(Plane("SeaPlane"));
			SixHoursPass();
			Resume();
			Assert.Empty(App.Offers.OffersList);
			Assert.False(offer.IsOffer);
		}

		static LotteryScreen OpenLottery()
		{
			// One frame runs before Show so the screen has started.
			BootApp();
			var lottery = Screens().GetScreen<LotteryScreen>();
			Runner.Frame();
			lottery.Show();
			return lottery;
		}

		static void SpinAndStop(LotteryScreen lottery)
		{
			// The first call starts the spin and the second, half a second later, stops it.
			lottery.Spin();
			Runner.RunSeconds(0.5f);
			lottery.Spin();
		}

		[Fact]
		public void ASpinWithATicketAwardsTheOrderedPrizeAndSaves()
		{
			var lottery = OpenLottery();
			// Two tickets pay for two spins; the third spin below has none.
			App.User.LotteryTickets = 2;

			SpinAndStop(lottery);
			// Prizes come in a fixed order: the first gives the smoke power-up, the second the sea
			// plane.
			Assert.True(Runner.RunUntil(() => App.User.CurrentLotteryPrize == 1, 5f));
			Assert.True(App.User.HasUnlockedPowerup(User.Profile.PowerupType.SMOKE));
			Runner.RunSeconds(2f);
			SpinAndStop(lottery);
			Assert.True(Runner.RunUntil(() => App.User.CurrentLotteryPrize == 2, 5f));
			Assert.True(App.User.Inventory.Contains(Plane("SeaPlane")));
			Assert.Equal(0, App.User.LotteryTickets);
			Runner.RunSeconds(2f);

			// Without tickets the spin awards nothing, so the prize index stays at 2.
			SpinAndStop(lottery);
			Runner.RunSeconds(3f);
			Assert.Equal(2, App.User.CurrentLotteryPrize);

			Restart();
			BootApp();
			Assert.Equal(2, App.User.CurrentLotteryPrize);
			Assert.True(App.User.Inventory.Contains(Plane("SeaPlane")));
			Assert.True(App.User.HasUnlockedPowerup(User.Profile.PowerupType.SMOKE));
			Assert.Equal(0, App.User.LotteryTickets);
		}

		[Fact]
		public void BuyingSpinsIsAnsweredUnpaidAndAddsNoTicket()
		{
			var lottery = OpenLottery();
			Set(lottery, "_lotteryStoreItem", Resources.Load<LotteryTicketsStoreItem>("Data/StoreItems/LotteryTickets"));
			// The purchase is answered unpaid, so no ticket is added and the more-spins button
			// stays.
			lottery.PurchaseSpins();
			Runner.Frames(5);
			Assert.Equal(0, App.User.LotteryTickets);
			Assert.True(Get<GameObject>(lottery, "_getMoreSpinsButton").activeSelf);

			// The flag is static; the finally block clears it so later tests, run one at a time,
			// see unpaid purchases again.
			UnityCallSDK.StandInPaid = true;
			try
			{
				lottery.PurchaseSpins();
				Runner.Frames(2);
				Assert.Equal(1, App.User.LotteryTickets);
			}
			finally
			{
				UnityCallSDK.StandInPaid = false;
			}
		}

		static OneTimeOfferScreen.Offer Offer(string plane)
		{
			var offer = new OneTimeOfferScreen.Offer();
			Set(offer, "_storeItem", Plane(plane).StoreItem);
			Set(offer, "_modelScale", 1f);
			return offer;
		}

		[Fact]
		public void TheOneTimeOfferSellsAtEightyPercentOffForCoins()
		{
			BootApp();
			// Two levels won and the starter pack marked as shown; with the counter at 4 the next
			// opening shows the offer and resets the counter to 0.
			App.User.Regions[0].Levels[0].Win(true, true, true);
			App.User.Regions[0].Levels[1].Win(true, true, false);
			App.User.SoftCurrency = 900;
			PlayerPrefs.SetInt(MissionSelectController.StarterPackDisplayedSaveKey, 1);
			PlayerPrefs.SetInt("OneTimeOfferCount", 4);
			var seaPlane = Plane("SeaPlane");
			// The sea plane's bundle is loaded first, so its model can appear at the screen's
			// spawn point.
			seaPlane.Request();
			Assert.True(Runner.RunUntil(() => seaPlane.IsReady, 2f));

			var sc = Screens((typeof(MissionSelectController), true), (typeof(OneTimeOfferScreen), false));
			var screen = sc.GetScreen<OneTimeOfferScreen>();
			Set(screen, "_possibleOffers", new List<OneTimeOfferScreen.Offer> { Offer("LandPlane"), Offer("SeaPlane") });
			Assert.True(Runner.RunUntil(() => screen.gameObject.activeSelf, 3f));
			Assert.False(sc.GetScreen<MissionSelectController>().gameObject.activeSelf);
			Assert.Equal(0, PlayerPrefs.GetInt("OneTimeOfferCount"));
			// 80 % off 5000 is 1000, formatted with N0 as the screen does.
			Assert.Equal($"{1000:N0}", Get<UILabel>(screen, "_price").text);
			Assert.Equal("80%", Get<UILabel>(screen, "_percentage").text);
			screen.Show();
			Runner.Frame();
			Assert.Equal(1, Get<Transform>(screen, "_spawnPoint").childCount);

			// 900 coins are less than 1000: nothing is bought and the balance stays.
			screen.ButtonPressed();
			Assert.False(App.User.Inventory.Contains(seaPlane));
			Assert.Equal(900, App.User.SoftCurrency);

			// 1500 coins buy it for 1000, leaving 500.
			App.User.SoftCurrency = 1500;
			screen.ButtonPressed();
			Assert.True(App.User.Inventory.Contains(seaPlane));
			Assert.Equal(500, App.User.SoftCurrency);
			Runner.Frame();
			Assert.True(sc.GetScreen<MissionSelectController>().gameObject.activeSelf);
		}

		[Fact]
		public void TheRouletteOpensTheDiscountStoreAtTheWonDiscount()
		{
			BootApp();
			App.User.Regions[0].Levels[0].Win(true, true, true);
			App.User.Regions[0].Levels[1].Win(true, false, false);
			PlayerPrefs.SetInt(MissionSelectController.StarterPackDisplayedSaveKey, 1);
			// With the counter at 4 the roulette opens by itself and the counter resets to 0.
			PlayerPrefs.SetInt("RouletteCount", 4);
			var sc = Screens((typeof(MissionSelectController), true));
			var roulette = sc.GetScreen<RouletteScreen>();
			Assert.True(Runner.RunUntil(() => roulette.gameObject.activeSelf, 3f));
			Assert.Equal(0, PlayerPrefs.GetInt("RouletteCount"));

			// The stop button is pressed twice, 1 s apart, before the wheel settles.
			roulette.StopButton();
			Runner.RunSeconds(1f);
			roulette.StopButton();
			var store = sc.GetScreen<DiscountStoreScreen>();
			Assert.True(Runner.RunUntil(() => store.gameObject.activeSelf, 10f));
			Assert.False(roulette.gameObject.activeSelf);
			int percent = int.Parse(Get<UILabel>(store, "_percentage").text.TrimEnd('%'));
			Assert.Contains(percent, new[] { 20, 40 });
			// For example 40 % gives 5000 × 60 / 100 = 3000, and 20 % gives 4000.
			int price = 5000 * (100 - percent) / 100;
			Assert.Equal($"{price:N0}", Get<UILabel>(store, "_price").text);

			App.User.SoftCurrency = 5000;
			store.Buy();
			Assert.True(App.User.Inventory.Contains(Plane("SeaPlane")));
			Assert.Equal(5000 - price, App.User.SoftCurrency);
			Assert.False(store.gameObject.activeSelf);
		}

		[Fact]
		public void TheFreeCoinsVideoAdds500Coins()
		{
			BootApp();
			var sc = Screens((typeof(FreeCoinsPopUp), false));
			Runner.Frame();
			int coins = App.User.SoftCurrency;
			// The free coins widget opens the popup; watching the video adds 500 coins within one
			// frame.
			UnityEngine.Object.FindObjectOfType<WidgetFreeCoins>().PopupChooseMethod();
			var popup = sc.GetScreen<FreeCoinsPopUp>();
			Assert.True(popup.gameObject.activeSelf);
			popup.PlayVideoAd();
			Runner.Frame();
			Assert.Equal(coins + 500, App.User.SoftCurrency);
		}

		[Fact]
		public void TheCrossRewardIsGivenOnceADay()
		{
			BootApp();
			var sc = Screens((typeof(FreeCoinsPopUp), false));
			var info = sc.GetScreen<InfoPopupScreen>();
			// The cross reward popup opens by itself after boot and pays 5000 coins when pressed.
			Assert.True(Runner.RunUntil(() => info.gameObject.activeSelf, 2f));
			int coins = App.User.SoftCurrency;
			info.ButtonPressed();
			Assert.Equal(coins + 5000, App.User.SoftCurrency);
			sc.GetScreen<FreeCoinsPopUp>().Show();
			// Once claimed, the free coins popup's cross reward button is disabled.
			Assert.False(Get<UIButton>(sc.GetScreen<FreeCoinsPopUp>(), "_crossRewardBtn").isEnabled);

			// After a restart on the same day the popup does not open again within 2 s.
			Restart();
			BootApp();
			info = Screens((typeof(FreeCoinsPopUp), false)).GetScreen<InfoPopupScreen>();
			Runner.RunSeconds(2f);
			Assert.False(info.gameObject.activeSelf);
		}
	}
}
