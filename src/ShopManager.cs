using System;
using System.Collections.Generic;
using System.Linq;
using CastleManager;
using CharacterWindowUI;
using UnityEngine;

/// <summary>
/// The game's economy on the active profile: prices and what the player can afford, chests,
/// characters and their upgrades, monster charges, resurrections, in-run rewards and the in-app
/// store. Every purchase pays from the profile, credits it and saves it; where the player lacks
/// the money and a camera is given, a SuggestionPopup offers ways to get it.
/// </summary>
public static class ShopManager
{
    public enum PriceCheck
    {
        AllValues,
        OnlyResources,
        OnlyGems,
        OnlyCoins,
        OnlyKeys
    }

    // Rewards of the offers in a SuggestionPopup; a resource not listed gives 0, so it is not
    // offered.
    private static readonly Dictionary<Resource, int> RVRewards = new Dictionary<Resource, int> { { Resource.Coins, 250 }, { Resource.Gems, 3 }, { Resource.Keys, 1 } };
    private static readonly Dictionary<Resource, int> FBLikeRewards = new Dictionary<Resource, int> { { Resource.Coins, 500 }, { Resource.Gems, 10 }, { Resource.Keys, 2 } };
    private static readonly Dictionary<Resource, int> GameRateRewards = new Dictionary<Resource, int> { { Resource.Coins, 500 }, { Resource.Gems, 10 }, { Resource.Keys, 2 } };

    private static RewardGenerator mRewardGenerator;
    private static InAppServerCommunication mInAppCommunication;
    private static InAppPurchasePopUp mPurchasePopup;

    public static event Action<InAppProduct[]> InAppProductsListUpdated;
    public static event Action<CharacterData> CharacterPurchased;
    public static event Action<PriceConstructor[]> IgorCaptureRewarded;
    public static event Action<PriceConstructor[]> MilestoneRewarded;
    public static event Action<PriceConstructor[]> ObstacleDestructionRewarded;

    public static void Initialize()
    {
        mRewardGenerator = new RewardGenerator();
        mInAppCommunication = InAppServerCommunication.Create();
        mInAppCommunication.ProductsListUpdated += OnProductsListUpdated;
        mInAppCommunication.ProductPurchaseReceived += mInAppCommunication.TryConsumeProduct;
        mInAppCommunication.ProductConsumeReceived += OnProductConsumed;
        mInAppCommunication.TransactionError += OnTransactionError;
    }

    /// <summary>
    /// Asks the store again, so purchases not yet consumed are credited to the new profile and
    /// the product lists are rebuilt for it.
    /// </summary>
    public static void OnProfileReload()
    {
        if (isInAppSystemConnected)
        {
            mInAppCommunication.ReloadInventory();
        }
    }

    #region InApp
    public static bool isInAppSystemConnected => mInAppCommunication != null && mInAppCommunication.connectionStatus == InAppServerCommunication.ConnectionStatus.Connected;

    /// <summary>
    /// The store's products, or the placeholders shown until the store is connected.
    /// </summary>
    public static InAppProduct[] inAppProducts => isInAppSystemConnected ? mInAppCommunication.inAppProducts : mInAppCommunication.inAppPlaceholderProducts;

    /// <summary>
    /// Starts a store purchase behind an InAppPurchasePopUp. iOnPurchased runs once the product is
    /// credited; a failed or unanswered purchase only closes the popup.
    /// </summary>
    public static void TryPurchaseInApp(InAppProduct iProduct, Camera iCamera, Action iOnPurchased)
    {
        if (!isInAppSystemConnected)
        {
            new NotificationPopup(iCamera, TextManager.GetText("Popop_NoInternetNotification"), null);
            return;
        }
        mPurchasePopup = new InAppPurchasePopUp(iCamera, iProduct, iOnPurchased);
        mInAppCommunication.TryPurchaseProduct(iProduct);
    }

    public static void TryRestore()
    {
        mInAppCommunication.RestorePurchases();
    }

    /// <summary>
    /// The product whose store id is the character's inAppAndroidName, or null.
    /// </summary>
    public static InAppProduct GetInAppProductForCharacter(string iInAppName)
    {
        return inAppProducts == null ? null : inAppProducts.FirstOrDefault(_product => _product.platformSpecificId == iInAppName);
    }

    /// <summary>
    /// A pack is offered until it is bought; a player specific one (the starter pack) only while
    /// its time lasts.
    /// </summary>
    public static bool GetPackAvailable(string iPackName, bool iIsPlayerSpecific)
    {
        if (ProfileManager.profile.GetPackProductRecorded(iPackName))
        {
            return false;
        }
        return !iIsPlayerSpecific || TimeManager.starterPackTimeLeft > TimeSpan.Zero;
    }

    public static InAppProduct GetChestInAppSuggestion(ChestType iChestType)
    {
        return inAppProducts == null ? null : inAppProducts.FirstOrDefault(_product => _product.inAppType == InAppProduct.InAppType.Chest && _product.chestType == iChestType);
    }

    /// <summary>
    /// The smallest gem product giving at least iGems, or null.
    /// </summary>
    public static InAppProduct GetGemsInAppSuggestion(int iGems)
    {
        if (inAppProducts == null)
        {
            return null;
        }
        return inAppProducts.Where(_product => _product.inAppType == InAppProduct.InAppType.Gems && _product.inAppValue >= iGems).OrderBy(_product => _product.inAppValue).FirstOrDefault();
    }

    private static void OnProductsListUpdated(InAppProduct[] iProducts)
    {
        if (InAppProductsListUpdated != null)
        {
            InAppProductsListUpdated(iProducts);
        }
    }

    /// <summary>
    /// Credits a paid product: gems; a chest as the price of opening it, which the purchase
    /// callback then spends; a pack as a Gift chest, recorded so it is not sold again; a
    /// character as owned.
    /// </summary>
    private static void OnProductConsumed(InAppProduct iProduct)
    {
        if (iProduct.inAppType == InAppProduct.InAppType.Gems)
        {
            Credit(new[] { new PriceConstructor(Resource.Gems, iProduct.inAppValue) }, "InApp", iProduct.platformSpecificId);
        }
        else if (iProduct.inAppType == InAppProduct.InAppType.Chest)
        {
            PriceConstructor lChestPrice = GetChestPrice(iProduct.chestType);
            Credit(new[] { new PriceConstructor(lChestPrice.resourceType, lChestPrice.value * iProduct.inAppValue) }, "InApp", iProduct.platformSpecificId);
        }
        else if (iProduct.inAppType == InAppProduct.InAppType.Pack)
        {
            if (ProfileManager.profile.packProducts == null)
            {
                ProfileManager.profile.packProducts = new List<string>();
            }
            ProfileManager.profile.packProducts.Add(iProduct.platformSpecificId);
            Credit(mRewardGenerator.GetChestReward(ChestType.Gift), "InApp", iProduct.platformSpecificId);
        }
        else if (iProduct.inAppType == InAppProduct.InAppType.Character)
        {
            CharacterData lCharacterData = Database.Characters.mCharacterDatas.Values.FirstOrDefault(_data => _data.inAppAndroidName == iProduct.platformSpecificId);
            if (lCharacterData != null && !GetCharacterPurchased(lCharacterData.characterName))
            {
                ProfileManager.AddPurchasedCharacter(lCharacterData);
                ProfileManager.SaveActiveProfile();
                if (CharacterPurchased != null)
                {
                    CharacterPurchased(lCharacterData);
                }
            }
        }

        if (mPurchasePopup != null && mPurchasePopup.TryEndPopup(iProduct))
        {
            mPurchasePopup = null;
        }
    }

    private static void OnTransactionError()
    {
        if (mPurchasePopup != null)
        {
            mPurchasePopup.ErrorEnd();
            mPurchasePopup = null;
        }
    }
    #endregion

    #region Chests
    public static bool freeChestAvailable => ProfileManager.profile.freeChestCharged;

    public static TimeSpan freeChestRechargeTimeLeft => TimeManager.freeChestRechargeTimeLeft;

    public static bool CheckCanBuySilverChest()
    {
        return GerAvailableResourceValue(Resource.Keys) >= GameConfig.KeyChestPrice;
    }

    public static bool CheckCanBuyGoldChest()
    {
        return GerAvailableResourceValue(Resource.Gems) >= GameConfig.GoldChestPrice;
    }

    /// <summary>
    /// How many chests the player can open now; the main menu marks the shop button when it is
    /// not 0.
    /// </summary>
    public static int GetShopWindowIndication()
    {
        return (freeChestAvailable ? 1 : 0) + (CheckCanBuySilverChest() ? 1 : 0) + (CheckCanBuyGoldChest() ? 1 : 0);
    }

    /// <summary>
    /// Opens a chest: the free Wood chest uses up its charge, the others are paid. The rewards are
    /// drawn, credited and saved, and returned in outRewards (null when the chest could not be
    /// opened).
    /// </summary>
    public static bool TryConsumeChest(ChestType iChestType, out PriceConstructor[] outRewards)
    {
        outRewards = null;
        if (iChestType == ChestType.Wood)
        {
            if (!freeChestAvailable)
            {
                return false;
            }
            ProfileManager.profile.freeChestCharged = false;
        }
        else if (!TryPay(new Price(GetChestPrice(iChestType)), "Chest", iChestType.ToString()))
        {
            return false;
        }
        outRewards = mRewardGenerator.GetChestReward(iChestType);
        Credit(outRewards, "Chest", iChestType.ToString());
        return true;
    }

    private static PriceConstructor GetChestPrice(ChestType iChestType)
    {
        return iChestType == ChestType.Gold ? new PriceConstructor(Resource.Gems, GameConfig.GoldChestPrice) : new PriceConstructor(Resource.Keys, GameConfig.KeyChestPrice);
    }
    #endregion

    #region Resources
    /// <summary>
    /// True when the profile holds every checked part of the price. outShortfall lists, for each
    /// checked part the player lacks, how much more is needed.
    /// </summary>
    public static bool CheckCanAffordPrice(Price iPrice, out List<PriceConstructor> outShortfall, PriceCheck iPriceCheck)
    {
        outShortfall = new List<PriceConstructor>();
        foreach (PriceConstructor lPart in iPrice.DeconstructToArray().Where(_part => GetIsChecked(_part.resourceType, iPriceCheck)))
        {
            int lAvailable = GerAvailableResourceValue(lPart.resourceType);
            if (lPart.value > lAvailable)
            {
                outShortfall.Add(new PriceConstructor(lPart.resourceType, lPart.value - lAvailable));
            }
        }
        return outShortfall.Count == 0;
    }

    public static int GetPlayerResource(Resource iResource)
    {
        return GerAvailableResourceValue(iResource);
    }

    public static int GerAvailableResourceValue(Resource iResource)
    {
        PlayerProfile lProfile = ProfileManager.profile;
        switch (iResource)
        {
            case Resource.Coins:
                return lProfile.coins;
            case Resource.Gems:
                return lProfile.gems;
            case Resource.Keys:
                return lProfile.keys;
            case Resource.Magnet:
                return lProfile.resourcesMagnet;
            case Resource.PotionEnchanter:
                return lProfile.resourcesPotionEnchanter;
            case Resource.Shield:
                return lProfile.resourcesShield;
            case Resource.ScoreBoost:
                return lProfile.resourcesScoreBoost;
            case Resource.Eye:
                return lProfile.resourcesEye;
            case Resource.Brain:
                return lProfile.resourcesBrain;
            default:
                throw new ArgumentOutOfRangeException("iResource");
        }
    }

    private static bool GetIsChecked(Resource iResource, PriceCheck iPriceCheck)
    {
        switch (iPriceCheck)
        {
            case PriceCheck.OnlyResources:
                return iResource != Resource.Coins && iResource != Resource.Gems && iResource != Resource.Keys;
            case PriceCheck.OnlyGems:
                return iResource == Resource.Gems;
            case PriceCheck.OnlyCoins:
                return iResource == Resource.Coins;
            case PriceCheck.OnlyKeys:
                return iResource == Resource.Keys;
            default:
                return true;
        }
    }

    /// <summary>
    /// Pays the price from the profile if the player has all of it, without saving. Otherwise
    /// nothing is paid and, when a camera is given, a SuggestionPopup for the price is opened.
    /// </summary>
    private static bool TryPay(Price iPrice, string iItemType, string iItemId, Camera iCamera = null, SuggestionPopup.ProcessActionHandler iActionHandler = null, SuggestionPopup.Context iContext = SuggestionPopup.Context.Generic)
    {
        List<PriceConstructor> lShortfall;
        if (!CheckCanAffordPrice(iPrice, out lShortfall, PriceCheck.AllValues))
        {
            if (iCamera != null)
            {
                new SuggestionPopup(iCamera, iPrice, iActionHandler, iContext);
            }
            return false;
        }
        PriceConstructor[] lParts = iPrice.DeconstructToArray();
        ProfileManager.SaveResources(lParts.Select(_part => new PriceConstructor(_part.resourceType, -_part.value)));
        AnalyticsManager.RecordResources(AnalyticsManager.FlowType.Sink, lParts, iItemType, iItemId);
        return true;
    }

    /// <summary>
    /// Adds the resources to the profile and saves it.
    /// </summary>
    private static void Credit(PriceConstructor[] iResources, string iItemType, string iItemId)
    {
        ProfileManager.SaveResources(iResources);
        AnalyticsManager.RecordResources(AnalyticsManager.FlowType.Source, iResources, iItemType, iItemId);
        ProfileManager.SaveActiveProfile();
    }
    #endregion

    #region Characters
    public static bool GetCharacterPurchased(string iCharacterName)
    {
        return ProfileManager.GetCharacterPurchased(iCharacterName);
    }

    /// <summary>
    /// True when a character of the type is for sale for coins, gems or brains, not yet owned, and
    /// affordable.
    /// </summary>
    public static bool GetCanAffordAnyAvatars(CharacterData.CharacterType iType)
    {
        List<PriceConstructor> lShortfall;
        return Database.Characters.mCharacterDatas.Values.Any(_data => _data.type == iType && GetIsSoldForResources(_data) && !GetCharacterPurchased(_data.characterName)
            && CheckCanAffordPrice(GetCharacterPrice(_data), out lShortfall, PriceCheck.AllValues));
    }

    public static bool TryPurchaseCharacter(CharacterData iCharacterData)
    {
        return TryPurchaseCharacter(iCharacterData, null, null);
    }

    /// <summary>
    /// Makes the character owned: free and event characters at once, the others when paid. In-app
    /// characters are bought through TryPurchaseInApp.
    /// </summary>
    public static bool TryPurchaseCharacter(CharacterData iCharacterData, Camera iCamera, SuggestionPopup.ProcessActionHandler iActionHandler)
    {
        if (GetCharacterPurchased(iCharacterData.characterName) || iCharacterData.priceType == CharacterData.CharacterPriceType.InApp)
        {
            return false;
        }
        if (GetIsSoldForResources(iCharacterData) && !TryPay(GetCharacterPrice(iCharacterData), "Character", iCharacterData.characterName, iCamera, iActionHandler))
        {
            return false;
        }
        ProfileManager.AddPurchasedCharacter(iCharacterData);
        ProfileManager.SaveActiveProfile();
        if (CharacterPurchased != null)
        {
            CharacterPurchased(iCharacterData);
        }
        return true;
    }

    /// <summary>
    /// The price of the next level of a boost: the boost's own castle resource (Eyes for the
    /// monster lifetime) from GameConfig.GetBoostUpgradePrice, and coins from
    /// GameConfig.GetScoreMultiplierPrice for the score multiplier, both at the current level.
    /// </summary>
    public static int GetCharacterUpgradePrice(string iCharacterName, BoostType iBoostType, out Resource outResource)
    {
        ICharacterProgression lProgression = ProfileManager.GetCharacterProgression(iCharacterName);
        int lLevel = lProgression == null ? 0 : GetBoostLevel(lProgression, iBoostType);
        switch (iBoostType)
        {
            case BoostType.Magnet:
                outResource = Resource.Magnet;
                break;
            case BoostType.Shield:
                outResource = Resource.Shield;
                break;
            case BoostType.PotionEnchanter:
                outResource = Resource.PotionEnchanter;
                break;
            case BoostType.ScoreBoost:
                outResource = Resource.ScoreBoost;
                break;
            case BoostType.MonsterLifetime:
                outResource = Resource.Eye;
                break;
            default:
                outResource = Resource.Coins;
                return GameConfig.GetScoreMultiplierPrice(lLevel);
        }
        return GameConfig.GetBoostUpgradePrice(lLevel);
    }

    /// <summary>
    /// True when the character is owned, the boost is below its top level and the player can pay
    /// the next level; outShortfall is what is missing of the price.
    /// </summary>
    public static bool CheckCanUpgradeCharacter(string iCharacterName, BoostType iBoostType, out List<PriceConstructor> outShortfall)
    {
        bool lCanAfford = CheckCanAffordPrice(GetUpgradePrice(iCharacterName, iBoostType), out outShortfall, PriceCheck.AllValues);
        return GetCanUpgrade(iCharacterName, iBoostType) && lCanAfford;
    }

    public static bool TryUpgradeCharacter(string iCharacterName, BoostType iBoostType, Camera iCamera, SuggestionPopup.ProcessActionHandler iActionHandler)
    {
        if (!GetCanUpgrade(iCharacterName, iBoostType) || !TryPay(GetUpgradePrice(iCharacterName, iBoostType), "Upgrade", iCharacterName + " " + iBoostType, iCamera, iActionHandler))
        {
            return false;
        }
        ProfileManager.UpgradeCharacter(iCharacterName, iBoostType);
        ProfileManager.SaveActiveProfile();
        return true;
    }

    private static bool GetIsSoldForResources(CharacterData iCharacterData)
    {
        return iCharacterData.priceType == CharacterData.CharacterPriceType.Coins || iCharacterData.priceType == CharacterData.CharacterPriceType.Gems || iCharacterData.priceType == CharacterData.CharacterPriceType.Brains;
    }

    private static Price GetCharacterPrice(CharacterData iCharacterData)
    {
        Resource lResource;
        int lValue = iCharacterData.GetPrice(out lResource);
        return new Price(new PriceConstructor(lResource, lValue));
    }

    private static Price GetUpgradePrice(string iCharacterName, BoostType iBoostType)
    {
        Resource lResource;
        int lValue = GetCharacterUpgradePrice(iCharacterName, iBoostType, out lResource);
        return new Price(new PriceConstructor(lResource, lValue));
    }

    private static bool GetCanUpgrade(string iCharacterName, BoostType iBoostType)
    {
        ICharacterProgression lProgression = ProfileManager.GetCharacterProgression(iCharacterName);
        int lMaxLevel = iBoostType == BoostType.MonsterLifetime ? GameConfig.maxMonsterLifetimeLevel : GameConfig.maxBoostLevel;
        return lProgression != null && GetBoostLevel(lProgression, iBoostType) < lMaxLevel;
    }

    private static int GetBoostLevel(ICharacterProgression iProgression, BoostType iBoostType)
    {
        switch (iBoostType)
        {
            case BoostType.Magnet:
                return iProgression.magnet;
            case BoostType.Shield:
                return iProgression.shield;
            case BoostType.PotionEnchanter:
                return iProgression.potionEnchanter;
            case BoostType.ScoreMultiplier:
                return iProgression.scoreMultiplier;
            case BoostType.ScoreBoost:
                return iProgression.scoreBoost;
            default:
                return iProgression.monsterLifetime;
        }
    }
    #endregion

    #region Monster charges and resurrection
    public static bool CanPurchaseMonsterCharge()
    {
        return ProfileManager.profile.monsterCharges < MonsterComponent.MaxCharges && GerAvailableResourceValue(Resource.Gems) >= GameConfig.MonsterChargeGemPrice;
    }

    /// <summary>
    /// The gems that fill every missing charge.
    /// </summary>
    public static int GetMonsterFullRechargePrice()
    {
        return (MonsterComponent.MaxCharges - ProfileManager.profile.monsterCharges) * GameConfig.MonsterChargeGemPrice;
    }

    public static bool TryPurchaseMonsterCharge(Camera iCamera)
    {
        return TryPurchaseMonsterCharges(1, iCamera);
    }

    public static bool TryPurchaseMaxMonsterCharges(Camera iCamera)
    {
        return TryPurchaseMonsterCharges(MonsterComponent.MaxCharges - ProfileManager.profile.monsterCharges, iCamera);
    }

    /// <summary>
    /// Pays the resurrection's gems; the caller offers the suggestions when it fails.
    /// </summary>
    public static bool TryResurrect(int iGems)
    {
        if (!TryPay(new Price(new PriceConstructor(Resource.Gems, iGems)), "Resurrection", iGems.ToString()))
        {
            return false;
        }
        ProfileManager.SaveActiveProfile();
        return true;
    }

    /// <summary>
    /// Charges are bought in a run's pause as well as in the menu, so the suggestions are those of
    /// a run, and the ones that need no window are carried out here.
    /// </summary>
    private static bool TryPurchaseMonsterCharges(int iCharges, Camera iCamera)
    {
        if (iCharges <= 0 || ProfileManager.profile.monsterCharges + iCharges > MonsterComponent.MaxCharges)
        {
            return false;
        }
        SuggestionPopup.ProcessActionHandler lActionHandler = _action => ProcessSuggestedAction(iCamera, _action);
        if (!TryPay(new Price(new PriceConstructor(Resource.Gems, iCharges * GameConfig.MonsterChargeGemPrice)), "MonsterCharge", iCharges.ToString(), iCamera, lActionHandler, SuggestionPopup.Context.InRun))
        {
            return false;
        }
        ProfileManager.profile.monsterCharges += iCharges;
        ProfileManager.SaveActiveProfile();
        return true;
    }

    private static void ProcessSuggestedAction(Camera iCamera, SuggestionAction iAction)
    {
        if (iAction is SuggestionBuyInApp)
        {
            TryPurchaseInApp(((SuggestionBuyInApp)iAction).product, iCamera, null);
        }
        else if (iAction is SuggestionWatchRV)
        {
            SuggestionWatchRV.ProcessAction(iCamera, (SuggestionWatchRV)iAction);
        }
        else if (iAction is SuggestionLikeFacebook)
        {
            SuggestionLikeFacebook.ProcessAction(iCamera, (SuggestionLikeFacebook)iAction);
        }
        else if (iAction is SuggestionRateGame)
        {
            SuggestionRateGame.ProcessAction(iCamera, (SuggestionRateGame)iAction);
        }
    }
    #endregion

    #region Rewards
    /// <summary>
    /// In-run rewards are only announced: the run records them and banks them when it ends.
    /// </summary>
    public static void RewardIgorCapture(string iSetName, int iSetLoop)
    {
        if (IgorCaptureRewarded != null)
        {
            IgorCaptureRewarded(mRewardGenerator.GenerateIgorCaptureReward(iSetName, iSetLoop));
        }
    }

    public static void RewardMilestone(int iMilestone)
    {
        if (MilestoneRewarded != null)
        {
            MilestoneRewarded(mRewardGenerator.GetBagPickupReward(iMilestone));
        }
    }

    public static void RewardObstacleDestruction()
    {
        if (ObstacleDestructionRewarded != null)
        {
            ObstacleDestructionRewarded(mRewardGenerator.GetObstacleDestructionReward());
        }
    }

    public static PriceConstructor GetRVReward(Resource iResource)
    {
        return GetOfferReward(RVRewards, iResource);
    }

    public static PriceConstructor GetFBLikeReward(Resource iResource)
    {
        return GetOfferReward(FBLikeRewards, iResource);
    }

    public static PriceConstructor GetGameRateReward(Resource iResource)
    {
        return GetOfferReward(GameRateRewards, iResource);
    }

    private static PriceConstructor GetOfferReward(Dictionary<Resource, int> iRewards, Resource iResource)
    {
        int lValue;
        iRewards.TryGetValue(iResource, out lValue);
        return new PriceConstructor(iResource, lValue);
    }
    #endregion
}
