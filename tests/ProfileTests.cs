/*
 * Checks the player profile against the game's own data assets. A profile changed in memory is
 * saved through App, and after Restart and a second Launch the user read back must hold the same
 * currency, XP, level, inventory, level stars and lottery date. Other tests check the level
 * computed after a Load that threw, how the inventory caps amounts and expands packs, and how
 * stars unlock, select and keep a region across a save.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>The profile, its inventory and its regions, saved and loaded through App on the game's data.</summary>
	public class ProfileTests : GameTest
	{
		/// <summary>
		/// Loads an airplane asset by its name from the Resources airplane data folder.
		/// </summary>
		static AirplaneData Plane(string name) => Resources.Load<AirplaneData>("Data/Airplanes/" + name);

		[Fact]
		public void ProfileSavedLoadsBackEqual()
		{
			AppTests.Launch();
			var user = App.User;
			int levelUps = 0;
			// The handler is attached before XP is set, so the level-up caused by 300 XP is
			// counted; it stays on this first user object, and the count is still one after the
			// reload.
			user.EventLevelUP += level => levelUps++;
			user.XP = 300;
			user.Inventory.Add(Plane("SeaPlane"));
			var level = user.Regions[0][0];
			// The flags true, true, false are read back after the reload as a completed level with
			// its second star and without its third, two stars in total.
			level.Win(true, true, false);
			user.SoftCurrency = 4321;
			// Captured before saving so the reloaded date can be compared with the one held in
			// memory.
			var rewardDate = user.LotteryRewardDate;
			Assert.True(App.SaveGame());

			// The asserts below read a user fetched again after Restart and a new Launch, not the
			// object changed above.
			Restart();
			AppTests.Launch();
			user = App.User;
			Assert.Equal(4321, user.SoftCurrency);
			Assert.Equal(300, user.XP);
			Assert.Equal(3, user.Level);
			Assert.Equal(1, levelUps);
			Assert.True(user.Inventory.Contains(Plane("SeaPlane")));
			var loaded = user.Regions[0][0];
			Assert.True(loaded.IsCompleted);
			Assert.True(loaded.Star2IsCompleted);
			Assert.False(loaded.Star3IsCompleted);
			Assert.Equal(2, user.TotalStars());
			Assert.Equal(rewardDate, user.LotteryRewardDate);
		}

		[Fact]
		public void LevelUpsWorkAfterAFailedLoad()
		{
			AppTests.Launch();
			var user = App.User;
			// A save whose lottery date cannot be parsed makes Load throw FormatException part
			// way; the test then requires that the same user still turns 300 XP into level 3.
			var save = new BRIBEVEL.Core.SaveObject { { "LotteryRewardDate", "not a date" } };
			Assert.Throws<System.FormatException>(() => user.Load(save, null));
			user.XP = 300;
			Assert.Equal(3, user.Level);
		}

		[Fact]
		public void InventoryCapsAmountsAndNotifiesNewItems()
		{
			AppTests.Launch();
			var inventory = App.User.Inventory;
			var sea = Plane("SeaPlane");
			int changes = 0;
			inventory.ItemAmountChanged += (item, old) => changes++;
			Assert.True(inventory.CanAdd(sea, sea.MaxQuantity));
			// Adding five more than the cap leaves exactly MaxQuantity, so adding one more exceeds
			// it by one.
			inventory.Add(sea, sea.MaxQuantity + 5);
			Assert.Equal(sea.MaxQuantity, inventory[sea].Amount);
			Assert.False(inventory.CanAdd(sea, 1, out int exceeded));
			Assert.Equal(1, exceeded);
			Assert.Contains(sea, inventory.Notify);
			// Removing one more than is held ends at zero and drops the item from Contains; the
			// two changes counted are the capped add and this remove.
			inventory.Remove(sea, sea.MaxQuantity + 1);
			Assert.Equal(0, inventory[sea].Amount);
			Assert.False(inventory.Contains(sea));
			Assert.Equal(2, changes);

			// A pack expands into its items, each within its own cap.
			var pack = Resources.Load<PackageData>("Data/Packs/StarterPack");
			// Two packs cannot be added whole, yet Add still applies them, each item stopping at
			// its own cap: one SeaPlane and one JetPlane.
			Assert.False(inventory.CanAdd(pack, 2));
			inventory.Add(pack, 2);
			Assert.Equal(1, inventory[sea].Amount);
			Assert.Equal(1, inventory[Plane("JetPlane")].Amount);
		}

		[Fact]
		public void RegionUnlockedByStarsIsSelectedAndKept()
		{
			AppTests.Launch();
			var regions = App.User.Regions;
			var second = regions[1];
			Assert.False(second.IsUnlocked);
			Assert.Same(regions[0], regions.Top);
			RegionData unlocked = null;
			regions.RegionUnlocked += r => unlocked = r;
			regions[0][0].Win(true, true, true);
			regions[0][1].Win(true, false, false);
			// Three stars from the first level and one from the second make the four stars
			// asserted for region 0 after the reload; this check makes sure they reach the second
			// region's StarsNeeded before Unlock.
			Assert.True(App.User.TotalStars() >= second.StarsNeeded);
			// Unlock must raise RegionUnlocked and move both Selected and Top to this region, all
			// checked before the save.
			second.Unlock();
			Assert.Same(second, unlocked);
			Assert.Same(second, regions.Selected);
			Assert.Same(second, regions.Top);
			App.SaveGame();

			Restart();
			AppTests.Launch();
			Assert.True(App.User.Regions[1].IsUnlocked);
			Assert.Same(App.User.Regions[1], App.User.Regions.Selected);
			Assert.Equal(4, App.User.Regions[0].CollectedStars());
		}
	}
}
