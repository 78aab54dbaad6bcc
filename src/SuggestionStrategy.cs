/*
 * Builds a list of ways to obtain a currency the player is short of, for a suggestion popup, and
 * defines the actions that popup offers. CreateStrategy checks the parts of a price in a fixed
 * order: resources, gems, coins, then keys. It builds a strategy for the first part the player
 * can't afford, from the shortfall list ShopManager returns. Each per-currency builder picks
 * actions from the popup context, ad availability and profile flags. CreateStrategy then keeps the
 * lowest-priority actions and sorts them for display, and some action classes have a static
 * ProcessAction that grants their reward.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Assets.Scripts.Network;

public class SuggestionStrategy
{
  /// <summary>
  /// Cap on the actions kept after trimming in CreateStrategy; for example, five candidates become
  /// the three with the lowest priority values.
  /// </summary>
  private const int MaxSuggestions = 3;

  /// <summary>
  /// Only the shortfall entries for this strategy's currency. It is a lazy Where query over the
  /// list passed in, so it is evaluated again each time it is enumerated.
  /// </summary>
  public readonly IEnumerable<CastleManager.PriceConstructor> priceResources;
  public readonly string description;

  public SuggestionAction[] suggestionActions;

  public SuggestionStrategy(IEnumerable<CastleManager.PriceConstructor> iPriceResources, string iDescription,
      SuggestionAction[] iSuggestionActions)
  {
    priceResources = iPriceResources;
    description = iDescription;
    suggestionActions = iSuggestionActions;
  }

  public enum StrategyType
  {
    Resources,
    Gems,
    Coins,
    Keys,
  }
  /// <summary>
  /// Set only by the builder methods through an object initializer, since the setter is private. A
  /// strategy made with the public constructor alone keeps the enum default, Resources.
  /// </summary>
  public StrategyType type { get; private set; }

  /// <summary>
  /// Returns null when every present part of the price is affordable, or when the price has none of
  /// these parts.
  /// </summary>
  public static SuggestionStrategy CreateStrategy(CastleManager.Price iPrice, SuggestionPopup.Context iContext)
  {
    SuggestionStrategy suggestionStrategy = null;

    // The order of these checks decides which shortfall is shown. If both resources and gems are
    // missing, only the resources strategy is built, and the later checks are skipped because
    // suggestionStrategy is no longer null.
    if (iPrice.isContainsResources)
    {
      // The out list holds ShopManager's shortfall entries; each builder filters it again by
      // currency.
      if (ShopManager.CheckCanAffordPrice(iPrice, out var resources, ShopManager.PriceCheck.OnlyResources) == false)
        suggestionStrategy = CreateResourcesStrategy(resources, iContext);
    }

    if (suggestionStrategy == null && iPrice.gems > 0)
    {
      if (ShopManager.CheckCanAffordPrice(iPrice, out var resources, ShopManager.PriceCheck.OnlyGems) == false)
        suggestionStrategy = CreateGemsStrategy(resources, iContext);
    }

    if (suggestionStrategy == null && iPrice.coins > 0)
    {
      if (ShopManager.CheckCanAffordPrice(iPrice, out var resources, ShopManager.PriceCheck.OnlyCoins) == false)
        suggestionStrategy = CreateCoinStrategy(resources, iContext);
    }

    if (suggestionStrategy == null && iPrice.keys > 0)
    {
      if (ShopManager.CheckCanAffordPrice(iPrice, out var resources, ShopManager.PriceCheck.OnlyKeys) == false)
        suggestionStrategy = CreateKeyStrategy(resources, iContext);
    }

    if (suggestionStrategy == null)
      return null;

    // Trims by priority first, where a lower value ranks higher. OrderBy is stable, so ties keep
    // the order in which the builder added them. For example, key actions with priorities 0, 3, 3,
    // 3 (run, video, like, rate) keep run, video and like, and rate is dropped.
    if (suggestionStrategy.suggestionActions.Length > MaxSuggestions)
    {
      suggestionStrategy.suggestionActions = suggestionStrategy.suggestionActions.OrderBy(_item => _item.priority).
          Take(MaxSuggestions).ToArray();
    }
    // The display sort runs even when nothing was trimmed. For survivors open-chest (display 2),
    // watch-video (3) and buy (2), the result is open-chest, buy, watch-video.
    suggestionStrategy.suggestionActions = 
      suggestionStrategy.suggestionActions.OrderBy(_item => _item.DisplayOrder).ToArray();

    return suggestionStrategy;
  }
  /// <summary>
  /// Outside a run, the challenge run is added with priority 0, so it always survives the trim, and
  /// its display order 0 shows it first. The other offers grant keys and are added only when their
  /// reward value is positive.
  /// </summary>
  private static SuggestionStrategy CreateKeyStrategy(List<CastleManager.PriceConstructor> iInsufficientKeys,
      SuggestionPopup.Context iContext)
  {
    var resources = iInsufficientKeys.Where(_item => _item.resourceType == Resource.Keys);
    var text = TextManager.GetText("Popup_Suggestion_Header_Keys");

    var actions = new List<SuggestionAction>();
    if (iContext != SuggestionPopup.Context.InRun)
      actions.Add(new SuggestionGoRun(SuggestionGoRun.Reason.CompleteChallenges, 0));

    // In debug builds the video, like and rate offers are added regardless of ad availability or
    // profile flags.
    if (CommonObjects.adController.isRewardedVideoAvailable || Debug.isDebugBuild)
    {
      var priceConstructor = ShopManager.GetRVReward(Resource.Keys);
      if (priceConstructor.value > 0)
        actions.Add(new SuggestionWatchRV(priceConstructor));
    }

    if (ProfileManager.profile.userLikedFacebook == false || Debug.isDebugBuild)
    {
      var priceConstructor = ShopManager.GetFBLikeReward(Resource.Keys);
      if (priceConstructor.value > 0)
        actions.Add(new SuggestionLikeFacebook(priceConstructor));
    }

    if (ProfileManager.profile.userRated == false || Debug.isDebugBuild)
    {
      var priceConstructor = ShopManager.GetGameRateReward(Resource.Keys);
      if (priceConstructor.value > 0)
        actions.Add(new SuggestionRateGame(priceConstructor));
    }

    return new SuggestionStrategy(resources, text, actions.ToArray())
    { type = StrategyType.Keys };
  }
  /// <summary>
  /// The run suggestion gets priority 10, the highest value here, so it is the first dropped when
  /// more than three actions exist. A wood chest is always offered. With a buyable gold chest and a
  /// video ready, the kept actions are wood chest, gold chest and video.
  /// </summary>
  private static SuggestionStrategy CreateCoinStrategy(List<CastleManager.PriceConstructor> iInsufficientCoins,
      SuggestionPopup.Context iContext)
  {
    var resources = iInsufficientCoins.Where(_item => _item.resourceType == Resource.Coins);
    var text = TextManager.GetText("Popup_Suggestion_Header_CastlePotions");

    var actions = new List<SuggestionAction>();
    actions.Add(new SuggestionGoRun(SuggestionGoRun.Reason.GatherPotions, 10));
    actions.Add(new SuggestionOpenChest(ChestType.Wood));

    // The gold chest is offered to open directly when it can be bought. Otherwise the builder
    // falls back to a gold-chest in-app product if ShopManager returns one.
    if (ShopManager.CheckCanBuyGoldChest())
      actions.Add(new SuggestionOpenChest(ChestType.Gold));
    else
    {
      var product = ShopManager.GetChestInAppSuggestion(ChestType.Gold);
      if (product != null)
        actions.Add(new SuggestionBuyInApp(product));
    }

    if (CommonObjects.adController.isRewardedVideoAvailable || Debug.isDebugBuild)
    {
      // No video reward is offered in the Resurrection context.
      if (iContext != SuggestionPopup.Context.Resurrection)
      {
        var priceConstructor = ShopManager.GetRVReward(Resource.Coins);
        if (priceConstructor.value > 0)
          actions.Add(new SuggestionWatchRV(priceConstructor));
      }
    }

    if (ProfileManager.profile.userLikedFacebook == false || Debug.isDebugBuild)
    {
      var priceConstructor = ShopManager.GetFBLikeReward(Resource.Coins);
      if (priceConstructor.value > 0)
        actions.Add(new SuggestionLikeFacebook(priceConstructor));
    }

    if (ProfileManager.profile.userRated == false || Debug.isDebugBuild)
    {
      var priceConstructor = ShopManager.GetGameRateReward(Resource.Coins);
      if (priceConstructor.value > 0)
        actions.Add(new SuggestionRateGame(priceConstructor));
    }
    
    return new SuggestionStrategy(resources, text, actions.ToArray()) { type = StrategyType.Coins };
  }
  /// <summary>
  /// The run suggestion (default priority 10) appears only outside runs and resurrection. The
  /// in-app offers for the gold chest and the first gem pack use priority 2, so they outrank video,
  /// like and rate offers (3) in the trim.
  /// </summary>
  private static SuggestionStrategy CreateGemsStrategy(List<CastleManager.PriceConstructor> iInsufficientGems,
      SuggestionPopup.Context iContext)
  {
    var resources = iInsufficientGems.Where(_item => _item.resourceType == Resource.Gems);
    var text = TextManager.GetText("Popup_Suggestion_Header_Gems");

    var actions = new List<SuggestionAction>();
    if (iContext != SuggestionPopup.Context.InRun && iContext != SuggestionPopup.Context.Resurrection)
      actions.Add(new SuggestionGoRun(SuggestionGoRun.Reason.GatherGems));

    if (iContext == SuggestionPopup.Context.Generic && ShopManager.CheckCanBuySilverChest())
      actions.Add(new SuggestionOpenChest(ChestType.Silver));

    if (iContext == SuggestionPopup.Context.ChestGold)
    {
      var product = ShopManager.GetChestInAppSuggestion(ChestType.Gold);
      if (product != null)
        actions.Add(new SuggestionBuyInApp(product, ShopWindow.GemInAppItem.BestOfferProp.None, 2));
    }

    // Uses the first gem shortfall entry's value to pick a pack. The second lookup asks with the
    // first pack's inAppValue + 1 (a 100-gem pack leads to a lookup with 101). That pack is marked
    // best offer and keeps the default priority 4.
    var missingGemsConstructor = resources.FirstOrDefault();
    if(missingGemsConstructor != null)
    {
      var product = ShopManager.GetGemsInAppSuggestion(missingGemsConstructor.value);
      if (product != null)
      {
        actions.Add(new SuggestionBuyInApp(product, ShopWindow.GemInAppItem.BestOfferProp.None, 2));

        var product2 = ShopManager.GetGemsInAppSuggestion(product.inAppValue + 1);
        if (product2 != null)
          actions.Add(new SuggestionBuyInApp(product2, ShopWindow.GemInAppItem.BestOfferProp.BestOffer));
      }
    }

    if (CommonObjects.adController.isRewardedVideoAvailable || Debug.isDebugBuild)
    {
      if (iContext != SuggestionPopup.Context.Resurrection)
      {
        var priceConstructor = ShopManager.GetRVReward(Resource.Gems);
        if (priceConstructor.value > 0)
          actions.Add(new SuggestionWatchRV(priceConstructor));
      }
    }

    if (ProfileManager.profile.userLikedFacebook == false || Debug.isDebugBuild)
    {
      var priceConstructor = ShopManager.GetFBLikeReward(Resource.Gems);
      if (priceConstructor.value > 0)
        actions.Add(new SuggestionLikeFacebook(priceConstructor));
    }

    if (ProfileManager.profile.userRated == false || Debug.isDebugBuild)
    {
      var priceConstructor = ShopManager.GetGameRateReward(Resource.Gems);
      if (priceConstructor.value > 0)
        actions.Add(new SuggestionRateGame(priceConstructor));
    }

    return new SuggestionStrategy(resources, text, actions.ToArray()) { type = StrategyType.Gems };
  }
  /// <summary>
  /// Anything in the shortfall except coins, gems and keys counts as a castle resource. When run,
  /// wood, silver and gold chests are all present, the run (priority 10) is the one trimmed,
  /// leaving the three chests.
  /// </summary>
  private static SuggestionStrategy CreateResourcesStrategy(List<CastleManager.PriceConstructor> iInsufficientResources,
      SuggestionPopup.Context iContext)
  {
    var resources = iInsufficientResources.Where(_item => _item.resourceType != Resource.Coins &&
        _item.resourceType != Resource.Gems && _item.resourceType != Resource.Keys);
    var text = TextManager.GetText("Popup_Suggestion_Header_CastleResources");

    var actions = new List<SuggestionAction>();
    actions.Add(new SuggestionGoRun(SuggestionGoRun.Reason.GatherResources));
    actions.Add(new SuggestionOpenChest(ChestType.Wood));
    if (iContext == SuggestionPopup.Context.Generic && ShopManager.CheckCanBuySilverChest())
      actions.Add(new SuggestionOpenChest(ChestType.Silver));

    if (ShopManager.CheckCanBuyGoldChest())
      actions.Add(new SuggestionOpenChest(ChestType.Gold));
    
    return new SuggestionStrategy(resources, text, actions.ToArray()) { type = StrategyType.Resources };
  }
}

#region Action Classes

/// <summary>
/// text and actionText are the strings shown for an entry, filled in by subclasses. In
/// CreateStrategy, a lower priority means the entry is kept first during trimming, and a lower
/// DisplayOrder means it is shown first. The base value 10 for both places an entry last.
/// </summary>
public abstract class SuggestionAction
{
  public string text;
  public string actionText;

  protected SuggestionAction()
  {
  }

  public virtual int priority
  {
    get { return 10; }
  }

  public virtual int DisplayOrder
  {
    get { return 10; }
  }
}
public class SuggestionWatchRV : SuggestionAction
{
  public readonly CastleManager.PriceConstructor reward;

  public SuggestionWatchRV(CastleManager.PriceConstructor iReward)
  {
    reward = iReward;
  }

  /// <summary>
  /// Without a verified network, shows a notice and returns without calling OnComplete. The reward
  /// is saved and the profile written only when the video reports it was watched, and OnComplete
  /// runs in both callback outcomes. In the editor with no video ready, the callback is invoked as
  /// watched. Elsewhere with no video ready, nothing happens.
  /// </summary>
  public static void ProcessAction(Camera iCamera, SuggestionWatchRV iAction, System.Action OnComplete = null)
  {
    if (NetworkController.isNetworkVerified == false)
    {
      var poupText = TextManager.GetText("Popop_NoInternetNotification");
      new NotificationPopup(iCamera, poupText, null);
      return;
    }

    Action<bool> OnShowRewardedVideo = (iWatched) =>
    {
      if (iWatched == false)
      {
        if (OnComplete != null)
          OnComplete();
        return;
      }

      ProfileManager.SaveResources(new List<CastleManager.PriceConstructor>() { iAction.reward });
      ProfileManager.SaveActiveProfile();

      if (OnComplete != null)
        OnComplete();

      SoundSystem.PlayAudioClipGroup("GUI_Suggestion_Reward");
    };

    if (CommonObjects.adController.isRewardedVideoAvailable)
      CommonObjects.adController.ShowRewardedVideo(AdController.Placement.Suggestion, OnShowRewardedVideo);
    else if (Application.isEditor)
      OnShowRewardedVideo(true); // Emulate
  }

  public override int priority
  {
    get { return 3; }
  }

  public override int DisplayOrder
  {
    get { return 3; }
  }
}
public class SuggestionLikeFacebook : SuggestionAction
{
  public readonly CastleManager.PriceConstructor reward;

  public SuggestionLikeFacebook(CastleManager.PriceConstructor iReward)
  {
    reward = iReward;
  }

  /// <summary>
  /// Unlike the video action, the no-network path here still calls OnComplete. The like flag is set
  /// and the reward saved before the page is opened. Once the flag is set, the builders stop
  /// offering this action outside debug builds.
  /// </summary>
  public static void ProcessAction(Camera iGuiCamera, SuggestionLikeFacebook iAction, System.Action OnComplete = null)
  {
    if (NetworkController.isNetworkVerified == false)
    {
      var poupText = TextManager.GetText("Popop_NoInternetNotification");
      new NotificationPopup(iGuiCamera, poupText, null);

      if (OnComplete != null)
        OnComplete();
      return;
    }

    ProfileManager.profile.userLikedFacebook = true;
    ProfileManager.SaveResources(new List<CastleManager.PriceConstructor> { iAction.reward });
    ProfileManager.SaveActiveProfile();

    Application.OpenURL("https://www.facebook.com/examplegamestudio/");

    if (OnComplete != null)
      OnComplete();

    SoundSystem.PlayAudioClipGroup("GUI_Suggestion_Reward");
  }
  public override int priority
  {
    get { return 3; }
  }

  public override int DisplayOrder
  {
    get { return 3; }
  }
}
public class SuggestionRateGame : SuggestionAction
{
  public readonly CastleManager.PriceConstructor reward;

  public SuggestionRateGame(CastleManager.PriceConstructor iReward)
  {
    reward = iReward;
  }

  /// <summary>
  /// Same flow as the like action, but it sets userRated, which stops the rate offer outside debug
  /// builds, and opens the store page.
  /// </summary>
  public static void ProcessAction(Camera iGuiCamera, SuggestionRateGame iAction, System.Action OnComplete = null)
  {
    if (NetworkController.isNetworkVerified == false)
    {
      var poupText = TextManager.GetText("Popop_NoInternetNotification");
      new NotificationPopup(iGuiCamera, poupText, null);

      if (OnComplete != null)
        OnComplete();
      return;
    }

    ProfileManager.profile.userRated = true;
    ProfileManager.SaveResources(new List<CastleManager.PriceConstructor> { iAction.reward });
    ProfileManager.SaveActiveProfile();

    Application.OpenURL("https://play.google.com/store/apps/details?id=com.ExampleGameStudio.SpiritRun2");

    if (OnComplete != null)
      OnComplete();

    SoundSystem.PlayAudioClipGroup("GUI_Suggestion_Reward");
  }
  public override int priority
  {
    get { return 3; }
  }

  public override int DisplayOrder
  {
    get { return 3; }
  }
}
/// <summary>
/// Holds a resource entry only and keeps the base priority and display order of 10.
/// </summary>
public class SuggestionDebugResourceDisplay : SuggestionAction
{
  public readonly CastleManager.PriceConstructor mResource;

  public SuggestionDebugResourceDisplay(CastleManager.PriceConstructor iPriceResource)
  {
    mResource = iPriceResource;
  }
}

public class SuggestionOpenChest : SuggestionAction
{
  public readonly ChestType type;

  public SuggestionOpenChest(ChestType iType)
  {
    type = iType;
    text = GetText(iType);
    actionText = TextManager.GetText("Button_OPEN");
  }

  public override int priority
  {
    get { return 2; }
  }

  public override int DisplayOrder
  {
    get { return 2; }
  }

  public string GetText(ChestType iType)
  {
    switch (iType)
    {
      case ChestType.Wood: return TextManager.GetText("Popup_Suggestion_Action_OpenChest_Wood");
      case ChestType.Silver: return TextManager.GetText("Popup_Suggestion_Action_OpenChest_Silver");
      case ChestType.Gold: break;
    }

    return null;
  }
}
public class SuggestionGoRun : SuggestionAction
{
  public enum Reason
  {
    GatherResources,
    GatherPotions,
    GatherGems,
    CompleteChallenges,
  }

  /// <summary>
  /// The default of 10 makes the run one of the first entries trimmed; the keys builder passes 0 to
  /// keep it.
  /// </summary>
  int mPriority = 10;
  public SuggestionGoRun(Reason iReason, int iPriority = 10)
  {
    mPriority = iPriority;
    text = GetText(iReason);
    actionText = TextManager.GetText("Popup_Suggestion_Action_Run_Button");
  }

  public override int priority
  {
    get { return mPriority; }
  }

  /// <summary>
  /// Display order 0 puts a kept run entry above every other action in the popup.
  /// </summary>
  public override int DisplayOrder
  {
    get { return 0; }
  }

  public string GetText(Reason iReason)
  {
    switch (iReason)
    {
      case Reason.GatherResources: return TextManager.GetText("Popup_Suggestion_Action_Run_GatherResources");
      case Reason.GatherPotions: return TextManager.GetText("Popup_Suggestion_Action_Run_GatherPotions");
      case Reason.GatherGems: return TextManager.GetText("Popup_Suggestion_Action_Run_GatherGems");
      case Reason.CompleteChallenges: return TextManager.GetText("Popup_Suggestion_Action_Run_CompleteChallenges");
    }

    return null;
  }
}
public class SuggestionBuyInApp : SuggestionAction
{
  public readonly InAppProduct product;
  public readonly ShopWindow.GemInAppItem.BestOfferProp bestOffer;
  int mPriority = 4;

  public SuggestionBuyInApp(InAppProduct iProduct, ShopWindow.GemInAppItem.BestOfferProp iBestOffer = 
      ShopWindow.GemInAppItem.BestOfferProp.None, int iPriority = 4)
  {
    product = iProduct;
    bestOffer = iBestOffer;
    mPriority = iPriority;

    // The button shows the price followed by the currency symbol, or by the currency code when the
    // symbol is null or empty.
    if (!string.IsNullOrEmpty(iProduct.currencySymbol))
      actionText = iProduct.price + iProduct.currencySymbol;
    else
      actionText = iProduct.price + iProduct.currencyCode;

    // The product name goes on the first line and its gem amount on a second line.
    text = TextManager.GetText("Popup_Suggestion_Action_PurchaseInApp") + " " +
        iProduct.name + "\n" + iProduct.inAppValue +  " " + TextManager.GetText("Resource_Gems");
  }

  public override int priority
  {
    get { return mPriority; }
  }

  public override int DisplayOrder
  {
    get { return 2; }
  }
}

#endregion
