/*
 * Checks ShopManager's purchases against the booted game's shared profile, with exact amounts set
 * first. This covers characters, boost upgrades, key and free chests, resurrections and store
 * purchases. It also buys by taps in the menu's Stats and Monsters windows and checks the
 * suggestions offered for a shortfall. A failing purchase must leave the amounts unchanged and
 * report what is missing in PriceConstructor lists.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using CastleManager;
using CharacterWindowUI;
using UnityEngine;
using Xunit;

[Collection("booted game")]
public class ShopTests
{
    readonly BootedGame mGame;
    public ShopTests(BootedGame iGame) { mGame = iGame; }

    static PlayerProfile profile => ProfileManager.profile;

    [Fact]
    public void BuyingACharacterTakesItsPriceAndTooFewCoinsChangeNothing()
    {
        // Takes the first coin-priced character not yet owned, so the purchase below can succeed.
        CharacterData lData = Database.Characters.mCharacterDatas.Values.First(_d =>
            _d.priceType == CharacterData.CharacterPriceType.Coins && !ShopManager.GetCharacterPurchased(_d.characterName));
        int lPrice = lData.GetPrice(out Resource lResource);
        Assert.Equal(Resource.Coins, lResource);

        profile.coins = lPrice - 1;
        Assert.False(ShopManager.TryPurchaseCharacter(lData));
        Assert.Equal(lPrice - 1, profile.coins);
        Assert.False(ShopManager.GetCharacterPurchased(lData.characterName));
        // With one coin short, the shortfall is a single Coins entry of 1.
        Assert.False(ShopManager.CheckCanAffordPrice(new Price(new PriceConstructor(Resource.Coins, lPrice)), out List<PriceConstructor> lShortfall, ShopManager.PriceCheck.AllValues));
        PriceConstructor lMissing = Assert.Single(lShortfall);
        Assert.Equal((Resource.Coins, 1), (lMissing.resourceType, lMissing.value));

        profile.coins = lPrice + 10;
        Assert.True(ShopManager.TryPurchaseCharacter(lData));
        // The price plus 10 leaves exactly 10, and buying the now-owned character again fails.
        Assert.Equal(10, profile.coins);
        Assert.True(ShopManager.GetCharacterPurchased(lData.characterName));
        Assert.False(ShopManager.TryPurchaseCharacter(lData));
    }

    [Fact]
    public void AnUpgradeRaisesTheBoostLevelAndTakesItsPrice()
    {
        string lName = profile.activeCharacterAvatar;
        int lLevel = ProfileManager.GetCharacterProgression(lName).magnet;
        int lPrice = ShopManager.GetCharacterUpgradePrice(lName, BoostType.Magnet, out Resource lResource);
        Assert.Equal(Resource.Magnet, lResource);
        // The price plus 3 magnets leaves 3 after the upgrade.
        profile.resourcesMagnet = lPrice + 3;

        Assert.True(ShopManager.TryUpgradeCharacter(lName, BoostType.Magnet, null, null));
        Assert.Equal(lLevel + 1, ProfileManager.GetCharacterProgression(lName).magnet);
        Assert.Equal(3, profile.resourcesMagnet);

        profile.resourcesMagnet = 0;
        // With no magnets, the check reports one Magnet shortfall, and the level stays one above
        // where it started.
        Assert.False(ShopManager.CheckCanUpgradeCharacter(lName, BoostType.Magnet, out List<PriceConstructor> lShortfall));
        Assert.Equal(Resource.Magnet, Assert.Single(lShortfall).resourceType);
        Assert.False(ShopManager.TryUpgradeCharacter(lName, BoostType.Magnet, null, null));
        Assert.Equal(lLevel + 1, ProfileManager.GetCharacterProgression(lName).magnet);
    }

    [Fact]
    public void AKeyChestTakesFiveKeysAndCreditsItsDrawnReward()
    {
        // A silver chest costs 5 keys, so 7 leaves 2, and the next try with 2 keys fails with null
        // rewards.
        profile.keys = 7;
        profile.gems = 0;
        profile.resourcesBrain = 0;
        Assert.True(ShopManager.TryConsumeChest(ChestType.Silver, out PriceConstructor[] lRewards));
        Assert.Equal(2, profile.keys);
        // A new RewardGenerator must yield the same rewards in the same order as the chest drew.
        // Gems and brains start at 0, so the profile then holds exactly the credited values.
        Assert.Equal(new RewardGenerator().GetChestReward(ChestType.Silver).Select(_r => (_r.resourceType, _r.value)), lRewards.Select(_r => (_r.resourceType, _r.value)));
        Assert.Equal(lRewards.Single(_r => _r.resourceType == Resource.Gems).value, profile.gems);
        Assert.Equal(lRewards.Single(_r => _r.resourceType == Resource.Brain).value, profile.resourcesBrain);

        Assert.False(ShopManager.TryConsumeChest(ChestType.Silver, out PriceConstructor[] lNone));
        Assert.Null(lNone);
        Assert.Equal(2, profile.keys);
    }

    [Fact]
    public void TheFreeChestOpensOnceUntilItIsChargedAgain()
    {
        // Charging the free chest lets one wood chest open; opening clears the charge, so a second
        // try fails.
        profile.freeChestCharged = true;
        int lCoins = profile.coins;
        Assert.True(ShopManager.TryConsumeChest(ChestType.Wood, out PriceConstructor[] lRewards));
        Assert.Equal(lCoins + lRewards.Single(_r => _r.resourceType == Resource.Coins).value, profile.coins);
        Assert.False(ShopManager.freeChestAvailable);
        Assert.False(ShopManager.TryConsumeChest(ChestType.Wood, out _));
    }

    [Fact]
    public void AResurrectionTakesItsGemsOnlyWhenAllAreThere()
    {
        profile.gems = 5;
        // Taking 6 gems from 5 fails with no change, and taking exactly 5 leaves 0.
        Assert.False(ShopManager.TryResurrect(6));
        Assert.Equal(5, profile.gems);
        Assert.True(ShopManager.TryResurrect(5));
        Assert.Equal(0, profile.gems);
    }

    [Fact]
    public void AnInAppPurchaseCreditsItsGemsOnlyWhenTheStoreAnswersPaid()
    {
        Assert.True(TestGame.WaitFor(() => ShopManager.isInAppSystemConnected, 10));
        InAppProduct lGems = ShopManager.inAppProducts.First(_p => _p.inAppType == InAppProduct.InAppType.Gems);
        profile.gems = 0;
        int lCredited = 0;
        // While purchasesPaid is false, 120 frames pass with no credit and no gems.
        ShopManager.TryPurchaseInApp(lGems, UnityEngine.Camera.main, () => lCredited++);
        TestGame.Frames(120);
        Assert.Equal(0, lCredited);
        Assert.Equal(0, profile.gems);

        // The flag is reset in finally so later purchases see an unpaid store again. The one paid
        // purchase credits once and adds inAppValue gems to 0.
        Prime31.GoogleIAB.purchasesPaid = true;
        try
        {
            ShopManager.TryPurchaseInApp(lGems, UnityEngine.Camera.main, () => lCredited++);
            TestGame.Frames(120);
        }
        finally
        {
            Prime31.GoogleIAB.purchasesPaid = false;
        }
        Assert.Equal(1, lCredited);
        Assert.Equal(lGems.inAppValue, profile.gems);
    }

    [Fact]
    public void AMonsterChargeBoughtInTheStatsWindowTakesItsGemsAndTooFewGemsChangeNothing()
    {
        (profile.monsterCharges, profile.gems) = (4, 2);
        mGame.menu.state = MainMenuGui.State.Stats;
        TestGame.Frames(60);
        TestGame.Tap(385, 527); // the charge's buy button
        // With 2 gems the charge is not bought. With 5 it is, leaving 2, so one charge costs 3
        // gems.
        Assert.Equal((4, 2), (profile.monsterCharges, profile.gems));
        Input.PressKey(KeyCode.Escape); // closes the suggestions offered instead
        TestGame.Frames(60);
        profile.gems = 5;
        TestGame.Tap(385, 527);
        Assert.Equal((5, 2), (profile.monsterCharges, profile.gems));
        mGame.menu.state = MainMenuGui.State.Main;
    }

    [Fact]
    public void AMonsterBoughtWithGemsIsOwnedActiveAndTheNextTransformUsesIt()
    {
        (string, TutorialController.TutorialState) lOld = (profile.activeMonsterAvatar, profile.tutorialState);
        (profile.gems, profile.tutorialState) = (50, TutorialController.TutorialState.Completed);
        mGame.menu.state = MainMenuGui.State.Monsters;
        TestGame.Frames(60);
        TestGame.Tap(656, 448); // the next monster
        TestGame.Frames(60);
        TestGame.Tap(558, 71); // its unlock button
        // The gems fall from 50 to 0, so Mutant_02 cost 50, and it becomes owned, active and the
        // runner's monster.
        Assert.Equal(0, profile.gems);
        Assert.True(ShopManager.GetCharacterPurchased("Mutant_02"));
        Assert.Equal("Mutant_02", profile.activeMonsterAvatar);
        Assert.Equal("Mutant_02", CommonObjects.runnerController.monster.mData.characterName);
        (CommonObjects.runnerController.monsterAvatar, profile.tutorialState) = lOld;
        mGame.menu.state = MainMenuGui.State.Main;
    }

    [Fact]
    public void AcceptingTheLikeSuggestionCreditsItsRewardOnceAndItIsNotOfferedAgain()
    {
        Assert.True(TestGame.WaitFor(() => NetworkController.isNetworkVerified, 10));
        profile.userLikedFacebook = false;
        profile.keys = 0;
        var lPrice = new Price(new PriceConstructor(Resource.Keys, 100));
        // A 100-key price with the like flag cleared must yield exactly one like action; Single
        // fails otherwise.
        SuggestionLikeFacebook lLike = SuggestionStrategy.CreateStrategy(lPrice, SuggestionPopup.Context.Generic).suggestionActions.OfType<SuggestionLikeFacebook>().Single();
        SuggestionLikeFacebook.ProcessAction(UnityEngine.Camera.main, lLike);
        Assert.Equal(lLike.reward.value, profile.keys);
        // savedProfile loads from the device, so processing the action must have saved the flag.
        Assert.True(BootedGame.savedProfile.userLikedFacebook);
        // Once the like is given, the same price offers no like action.
        Assert.Empty(SuggestionStrategy.CreateStrategy(lPrice, SuggestionPopup.Context.Generic).suggestionActions.OfType<SuggestionLikeFacebook>());
    }

    [Fact]
    public void AGemShortfallOffersToWatchAVideoForGems()
    {
        // A price 100 gems above what the profile holds always leaves a gem shortfall, for which
        // exactly one watch-video action paying gems must be offered.
        var lPrice = new Price(new PriceConstructor(Resource.Gems, profile.gems + 100));
        SuggestionWatchRV lVideo = SuggestionStrategy.CreateStrategy(lPrice, SuggestionPopup.Context.Generic).suggestionActions.OfType<SuggestionWatchRV>().Single();
        Assert.Equal(Resource.Gems, lVideo.reward.resourceType);
    }
}
