/*
 * Exercises the store end to end: each test boots the app, runs frames with Runner, buys through
 * App.Store.Buy with coins or in-app purchases, and checks the user's coins, inventory, selected
 * airplane and paying flag. In-app purchases are answered unpaid until StandIns.AppStore.SetPaid
 * names their product id, so a test can buy once unpaid and once paid. Restart followed by BootApp
 * checks that results persist. The button and card tests build UI objects by hand and read their
 * private price labels.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.MissionSelectTests;

namespace Tests
{
	/// <summary>
	/// The App prefab's Store, with the store items and airplanes of src/Resources and the billing
	/// stand-in's product list; purchases are answered unpaid unless a test pays.
	/// </summary>
	public class StoreTests : GameTest
	{
		/// <summary>
		/// Product id marked paid before the second jet purchase, so that purchase is answered as
		/// paid.
		/// </summary>
		const string JetSku = "com.bribevel.flight.jetplane";

		static StoreItem Item(string plane)
		{
			// Single throws if no airplane item, or more than one, carries a plane of that name,
			// so a renamed or duplicated resource fails here.
			return App.Store.GetItems<AirplaneStoreItem>().Single(i => i.Item.name == plane);
		}

		static AirplaneData Plane(string name)
		{
			return Resources.Load<AirplaneData>("Data/Airplanes/" + name);
		}

		/// <summary>
		/// Returns null if the callback has not fired within maxSeconds, so an assertion on the
		/// result shows null instead of waiting forever.
		/// </summary>
		static Store.BuyResult? Buy(StoreItem item, float maxSeconds = 2)
		{
			Store.BuyResult? result = null;
			App.Store.Buy(item, r => result = r);
			Runner.RunUntil(() => result != null, maxSeconds);
			return result;
		}

		[Fact]
		public void ACoinPurchaseTakesTheCostAndAddsThePlaneAndTooFewCoinsChangeNothing()
		{
			BootApp();
			Runner.Frame();
			var sea = Item("SeaPlane");
			// One coin short of the cost: the purchase must fail and leave both the coins and the
			// inventory untouched.
			App.User.SoftCurrency = sea.SoftCurrencyCost - 1;
			Assert.Equal(Store.BuyResult.FailedNotEnoughCurrency, Buy(sea));
			Assert.Equal(sea.SoftCurrencyCost - 1, App.User.SoftCurrency);
			Assert.False(App.User.Inventory.Contains(Plane("SeaPlane")));

			// Giving cost + 100 means a success must leave exactly 100, proving only the cost was
			// taken.
			App.User.SoftCurrency = sea.SoftCurrencyCost + 100;
			Assert.Equal(Store.BuyResult.Succeeded, Buy(sea));
			Assert.Equal(100, App.User.SoftCurrency);
			Assert.True(App.User.Inventory.Contains(Plane("SeaPlane")));

			// A fresh boot after Restart must still see the plane and the 100 coins.
			Restart();
			BootApp();
			Assert.True(App.User.Inventory.Contains(Plane("SeaPlane")));
			Assert.Equal(100, App.User.SoftCurrency);
		}

		[Fact]
		public void AnUnpaidInAppPurchaseFailsAndAPaidOneAppliesThePlane()
		{
			BootApp();
			Runner.Frame();
			var jet = Item("JetPlane");
			// Answered by the store within a second, not by the 15 s timeout.
			var overlay = App.Store.GetComponentInChildren<IapProcessing>(true).gameObject;
			Store.BuyResult? unpaid = null;
			App.Store.Buy(jet, r => unpaid = r);
			Assert.True(overlay.activeSelf);
			Runner.RunUntil(() => unpaid != null, 1);
			Assert.Equal(Store.BuyResult.FailedIap, unpaid);
			Assert.False(overlay.activeSelf);
			Assert.False(App.User.Inventory.Contains(Plane("JetPlane")));
			Assert.False(BRIBEVEL.Modules.Iap.IsPayingUser);

			// Only after this product id is marked paid does a second purchase succeed, select the
			// jet and mark the user as paying.
			StandIns.AppStore.SetPaid(JetSku);
			Assert.Equal(Store.BuyResult.Succeeded, Buy(jet, 1));
			Assert.True(App.User.Inventory.Contains(Plane("JetPlane")));
			Assert.Same(Plane("JetPlane"), App.User.SelectedAirplane);
			Assert.True(BRIBEVEL.Modules.Iap.IsPayingUser);
		}

		[Fact]
		public void ThePaidStarterPackExpandsIntoItsPlanesWithinTheirCap()
		{
			BootApp();
			Runner.Frame();
			var pack = App.Store.GetItems<PackageStoreItem>().Single(i => i.Item.name == "StarterPack");
			// Owning a SeaPlane first lets the test check that the pack leaves its amount at 1
			// rather than 2, while the JetPlane arrives at 1 and is selected.
			App.User.Inventory.Add(Plane("SeaPlane"));
			StandIns.AppStore.SetPaid("com.bribevel.flight.starterpack");
			Assert.Equal(Store.BuyResult.Succeeded, Buy(pack, 1));
			Assert.Equal(1, App.User.Inventory[Plane("SeaPlane")].Amount);
			Assert.Equal(1, App.User.Inventory[Plane("JetPlane")].Amount);
			Assert.Same(Plane("JetPlane"), App.User.SelectedAirplane);
		}

		[Fact]
		public void PricesReachTheBuyButtonOnceTheProductListArrives()
		{
			// App made, before its first frame: the store asks for its product list once it runs.
			Program.Launch();
			var button = Fill(Make<BuyButton>(null));
			button.gameObject.SetActive(true);
			var jet = Item("JetPlane");
			button.Setup(jet);
			// Before the product list arrives, the label holds the localized get-it text instead
			// of a price.
			Assert.Equal(Localization.Get("PopupButtonGetIt"), Get<UILabel>(button, "_priceIap").text);

			bool received = false;
			// Setup is rerun inside the handler so the label is refilled once prices are known;
			// asserting RunUntil makes a missing event fail here rather than at the price check.
			App.Store.ProductListReceived += () => { received = true; button.Setup(jet); };
			Assert.True(Runner.RunUntil(() => received, 2));
			Assert.Equal("$2.99", Get<UILabel>(button, "_priceIap").text);
		}

		/// <summary>A card on a page of the store screen selling the pack of Data/Packs, as the scene holds it.</summary>
		static PackageCard Card(StoreBoxScreen store, string page, string pack)
		{
			var card = Fill(Make<PackageCard>(Get<GameObject>(store, page).transform, pack));
			Set(card, "_packagePack", Resources.Load<PackageData>("Data/Packs/" + pack));
			card.gameObject.SetActive(true);
			return card;
		}

		[Fact]
		public void TheStarterPackCardShowsItsPrice()
		{
			BootApp();
			var sc = Screens();
			var store = sc.GetScreen<StoreBoxScreen>();
			var card = Card(store, "_packagesPage", "StarterPack");
			// The screen's card array is replaced with the test's card, so that is the card
			// ShowPackages prices.
			Set(store, "_packageCards", new[] { card });
			sc.ShowScreen<StoreBoxScreen>().ShowPackages();
			Runner.Frame();
			// No errors may be logged during the frame in which the prices are filled.
			Assert.Empty(Runner.Errors);
			Assert.Equal("$4.99", Get<UILabel>(card, "_realPrices").text);
		}

		[Fact]
		public void ACoinPackCardAddsItsCoinsOnlyWhenPaid()
		{
			BootApp();
			var sc = Screens();
			var store = sc.GetScreen<StoreBoxScreen>();
			var cards = new[] { Card(store, "_coinsPage", "Coins5000"), Card(store, "_coinsPage", "Coins20000") };
			sc.GetScreen<CoinsPopUp>().GetCoinsPressed();
			Runner.Frame();
			Assert.Equal(new[] { "$0.99", "$2.99" }, cards.Select(c => Get<UILabel>(c, "_realPrices").text));
			int coins = App.User.SoftCurrency;
			// The first buy is unpaid; after a second of frames the coins must be unchanged.
			cards[0].Buy();
			Runner.RunSeconds(1);
			Assert.Equal(coins, App.User.SoftCurrency);

			StandIns.AppStore.SetPaid("com.bribevel.flight.coins5000");
			cards[0].Buy();
			Assert.True(Runner.RunUntil(() => App.User.SoftCurrency == coins + 5000, 1));
			Restart();
			BootApp();
			Assert.Equal(coins + 5000, App.User.SoftCurrency);
		}

		[Fact]
		public void ARestoreEndsWithTheStoresAnswer()
		{
			BootApp();
			Runner.Frame();
			bool? success = null;
			int restored = -1;
			// The limit of 16 s outlasts the 15 s timeout named in the in-app purchase test; with
			// nothing paid, the expected answer is success with 0 restored and no JetPlane.
			App.Store.GetComponent<IapWrapper>().RestorePurchases((ok, count) => { success = ok; restored = count; });
			Assert.True(Runner.RunUntil(() => success != null, 16));
			Assert.True(success);
			Assert.Equal(0, restored);
			Assert.False(App.User.Inventory.Contains(Plane("JetPlane")));
		}
	}
}
