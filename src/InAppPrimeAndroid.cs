/*
 * Connects the game to Google Play billing through the Prime31 GoogleIAB plugin and turns the
 * plugin's callbacks into the base class's product events. The constructor subscribes to the
 * plugin's static events. Connect calls init, the billing-supported callback queries the inventory
 * for ProductSkus, and the result is parsed into mInAppProducts, sets the status to Connected and
 * raises ProductsListUpdated. Purchase and consume callbacks look product ids up in
 * mInAppProducts, so they depend on a finished inventory query. A failed init or query sets the
 * status back to Disconnected, so the base class reconnects on the next verified network report.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Network;
using Prime31;

public class InAppPrimeAndroid : InAppServerCommunication 
{
  private  const string AndroidBillingKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

  /// <summary>
  /// Starts as Disconnected, the enum's first member. Connect sets it to EstablishingConnection, a
  /// successful inventory load sets Connected, and the init and query failure handlers set
  /// Disconnected.
  /// </summary>
  private ConnectionStatus mConnectionStatus;
  /// <summary>
  /// Read once when the object is built, and used to limit the error logs in the failure handlers
  /// and the product listing to debug builds.
  /// </summary>
  private readonly bool isDebugBuild = Debug.isDebugBuild;

  /// <summary>
  /// The ids sent with every inventory query; the store returns details only for these. The
  /// placeholder array below covers only some of them.
  /// </summary>
  private readonly string[] ProductSkus = new string[]
  {
    "res.gems.60",
    "res.gems.150",
    "res.gems.300",
    "res.gems.3000",
    "chest.gold",
    "character.mutant4",
    "pack.starter.1",
    "character.zatman",
    "character.zimpson",
    "character.zario"
  };

  
  /// <summary>
  /// Fixed entries returned by inAppPlaceholderProducts, built without any store query. Unlike
  /// parsed products they have no price or currency, and their type data is set by hand rather than
  /// parsed from the id.
  /// </summary>
  private readonly InAppProduct[] mInAppPlaceholderProducts = new InAppProduct[]
                                                                {
                                                                  new InAppProduct()
                                                                  {
                                                                    name = "Pile Of Gems",
                                                                    inAppType = InAppProduct.InAppType.Gems,
                                                                    inAppValue = 60,
                                                                    platformSpecificId = "res.gems.60"
                                                                  },
                                                                  new InAppProduct()
                                                                  {
                                                                    name = "Barrel Of Gems",
                                                                    inAppType = InAppProduct.InAppType.Gems,
                                                                    inAppValue = 150,
                                                                    platformSpecificId = "res.gems.150"
                                                                  },
                                                                  new InAppProduct()
                                                                  {
                                                                    name = "Chest Of Gems",
                                                                    inAppType = InAppProduct.InAppType.Gems,
                                                                    inAppValue = 300,
                                                                    platformSpecificId = "res.gems.300"
                                                                  },
                                                                  new InAppProduct()
                                                                  {
                                                                    name = "Tons Of Gems",
                                                                    inAppType = InAppProduct.InAppType.Gems,
                                                                    inAppValue = 3000,
                                                                    platformSpecificId = "res.gems.3000"
                                                                  },
                                                                  new InAppProduct()
                                                                  {
                                                                    name = "Starter Pack",
                                                                    inAppType = InAppProduct.InAppType.Pack,
                                                                    packName = "starter",
                                                                    platformSpecificId = "pack.starter.1"
                                                                  },
                                                                  new InAppProduct()
                                                                  {
                                                                    name = "Gold Chest",
                                                                    inAppType = InAppProduct.InAppType.Chest,
                                                                    chestType = ChestType.Gold,
                                                                    platformSpecificId = "chest.gold"
                                                                  },
                                                                  new InAppProduct()
                                                                  {
                                                                    name = "Zatman",
                                                                    inAppType = InAppProduct.InAppType.Character,
                                                                    platformSpecificId = "character.zatman"
                                                                  },
                                                                 };
  /// <summary>
  /// Subscribes once to the plugin's static events, so these handlers must be in place before
  /// Connect triggers any callback. The failure handlers are anonymous, so each is written inline
  /// here.
  /// </summary>
  public InAppPrimeAndroid()
  {
    GoogleIABManager.billingSupportedEvent += OnConnectionEstablished;
    // Billing not available: the status goes back to Disconnected so that a later network report
    // can start Connect again.
    GoogleIABManager.billingNotSupportedEvent += delegate (string iError)
      {
        if ( isDebugBuild ) Debug.LogError("InAppPrimeAndroid: billingNotSupportedEvent with message: " + iError);
        mConnectionStatus = ConnectionStatus.Disconnected;
      };
    GoogleIABManager.queryInventorySucceededEvent += OnRetrieveProductsFinished;
    GoogleIABManager.queryInventoryFailedEvent += delegate (string iError)
      {
        if ( isDebugBuild ) Debug.LogError("InAppPrimeAndroid: queryInventoryFailedEvent with message: " + iError);
        mConnectionStatus = ConnectionStatus.Disconnected;
     };

    GoogleIABManager.purchaseSucceededEvent += OnProductPurchased;
    // The plugin's message and code are dropped; listeners only learn that a transaction failed.
    GoogleIABManager.purchaseFailedEvent += delegate(string iS, int iI)
      {
        OnTransactionError();
      };
    GoogleIABManager.consumePurchaseSucceededEvent += OnProductConsumed;
    // A failed consume only logs, and only in debug builds; no event is raised, so listeners never
    // hear about it.
    GoogleIABManager.consumePurchaseFailedEvent += delegate (string iError)
      {
        if (isDebugBuild) Debug.LogError("InAppPrimeAndroid: consumePurchaseFailedEvent with message: "+iError);
      };
  }

  public override InAppProduct[] inAppPlaceholderProducts
  {
    get
    {
      return mInAppPlaceholderProducts;
    }
  }

  public override ConnectionStatus connectionStatus
  {
    get
    {
      return mConnectionStatus;
    }
  }

  public override void Connect()
  {
    // Ignores repeated calls while an init is still pending, so a burst of network reports starts
    // only one init. Any other status, Connected included, starts a new init.
    if (mConnectionStatus == ConnectionStatus.EstablishingConnection)
    {
      return;
    }

    mConnectionStatus = ConnectionStatus.EstablishingConnection;

    // The answer comes back later as billingSupportedEvent or billingNotSupportedEvent.
    GoogleIAB.init(AndroidBillingKey);
  }
  public override void ReloadInventory()
  {
    // The result arrives through queryInventorySucceededEvent, which rebuilds mInAppProducts and
    // re-reports owned purchases.
    GoogleIAB.queryInventory(ProductSkus);
  }

  public override void TryPurchaseProduct(InAppProduct iProduct)
  {
    // Success comes back as purchaseSucceededEvent, which is handled by the GooglePurchase
    // overload of OnProductPurchased below.
    GoogleIAB.purchaseProduct(iProduct.platformSpecificId);
  }

  public override void TryConsumeProduct(InAppProduct iPurchasedProduct)
  {
    GoogleIAB.consumeProduct(iPurchasedProduct.platformSpecificId);
  }
  
  
  /// <summary>
  /// Builds an InAppProduct from store data and works out its type from the product id. It returns
  /// null when a known prefix cannot be parsed; the caller drops nulls. An id with no known prefix
  /// is kept with type Undefined, the enum's default.
  /// </summary>
  private static InAppProduct ParseProduct(GoogleSkuInfo iProductTemplate)
  {
    var product = new InAppProduct();

    product.name = iProductTemplate.title;
    if (!string.IsNullOrEmpty(product.name))
    {
      // Drops the suffix the store adds to titles, for example "Pile Of Gems (Some Game)" becomes
      // "Pile Of Gems". A title that contains " (" more than once is kept whole.
      var nameNoId = product.name.Split(new string[] { " (" }, StringSplitOptions.None);
      if (nameNoId.Length == 2)
      {
        product.name = nameNoId[0];
      }
    }
    product.platformSpecificId = iProductTemplate.productId;
    // Micros to units: 1990000 becomes 1.99.
    product.price = iProductTemplate.priceAmountMicros * 0.000001f;
    product.currencyCode = iProductTemplate.priceCurrencyCode;
    if (!string.IsNullOrEmpty(iProductTemplate.priceCurrencyCode))
    {
      product.currencySymbol = CurrencyCodeMapper.GetCurrencySymbol(iProductTemplate.priceCurrencyCode);
    }
    else
    {
      if (!string.IsNullOrEmpty(iProductTemplate.price))
      {
        // With no currency code, the symbol is whatever the formatted price string holds besides
        // digits, '-', ' ', '.' and ','. For example "$1.99" gives "$".
        var currencySymbol = new string(iProductTemplate.price.Where(c => c != '-' && c != ' '
                                && c != '.' && c != ',' && (c < '0' || c > '9')).ToArray());
        product.currencySymbol = currencySymbol;
      }
    }

    string internalId = iProductTemplate.productId;
    // The id "res.gems.150" splits on "gems." into "res." and "150", so the product gets 150 as
    // its gem count. A suffix that is not an integer makes the method return null.
    if (internalId.StartsWith("res.") && internalId.Contains("gems."))
    {
      var splittedArray = internalId.Split(new string[] { "gems." }, StringSplitOptions.None);
      if ( splittedArray.Length != 2 )
      {
        Debug.LogError("InAppAndroidCommunication: Unable to parse inApp type " + splittedArray);
        return null;
      }

      int gemsAmount = 0;
      bool res = int.TryParse(splittedArray[1], out gemsAmount);
      if ( !res )
      {
        Debug.LogError("InAppAndroidCommunication: Unable to parse inApp type " + splittedArray);
        return null;
      }
      product.inAppType = InAppProduct.InAppType.Gems;
      product.inAppValue = gemsAmount;
    }
    else if ( internalId.StartsWith("character.") )
    {
      // For characters only the type is set; the id suffix is checked for a single occurrence but
      // not stored.
      var splittedArray = internalId.Split(new string[] { "character." }, StringSplitOptions.None);
      if (splittedArray.Length != 2)
      {
        Debug.LogError("InAppAndroidCommunication: Unable to parse inApp type " + splittedArray);
        return null;
      }
      product.inAppType = InAppProduct.InAppType.Character;
    }
    else if ( internalId.StartsWith("pack.") )
    {
      // Everything after "pack." becomes packName, so "pack.starter.1" gives "starter.1".
      var splittedArray = internalId.Split(new string[] { "pack." }, StringSplitOptions.None);
      if (splittedArray.Length != 2)
      {
        Debug.LogError("InAppAndroidCommunication: Unable to parse inApp type " + splittedArray);
        return null;
      }
      product.inAppType = InAppProduct.InAppType.Pack;
      product.packName = splittedArray[1];
    }
    else if ( internalId.StartsWith("chest.") )
    {
      var splittedArray = internalId.Split(new string[] { "chest." }, StringSplitOptions.None);
      if (splittedArray.Length != 2)
      {
        Debug.LogError("InAppAndroidCommunication: Unable to parse inApp type " + splittedArray);
        return null;
      }

      // The suffix is compared with the lowercased enum names, so "chest.gold" matches Gold. A
      // suffix that matches none of them leaves the default Wood.
      var chestType = ChestType.Wood;
      if (splittedArray[1].Equals(ChestType.Wood.ToString().ToLower()))
      {
        chestType = ChestType.Wood;
      } else if ( splittedArray[1].Equals( ChestType.Silver.ToString().ToLower() ) )
      {
        chestType = ChestType.Silver;
      } else if ( splittedArray[1].Equals(ChestType.Gold.ToString().ToLower() ) )
      {
        chestType = ChestType.Gold;
      }

      product.inAppType = InAppProduct.InAppType.Chest;
      product.chestType = chestType;
      // A chest product always counts as one chest.
      product.inAppValue = 1;
    }
    return product;
  }

  /// <summary>
  /// Runs when init succeeds; the status stays EstablishingConnection until the inventory result
  /// arrives.
  /// </summary>
  private void OnConnectionEstablished()
  {
    GoogleIAB.queryInventory(ProductSkus);
  }
  private void OnRetrieveProductsFinished(List<GooglePurchase> iPurchaseList, List<GoogleSkuInfo> iSkuInfoList)
  {
    // An empty result leaves the status and the product list as they were, so a pending Connect
    // call keeps reporting EstablishingConnection.
    if (iSkuInfoList == null || iSkuInfoList.Count == 0)
    {
      Debug.LogError("InAppPrimeAndroid: OnRetrieveProductsFinished with empty iSkuInfoList");
      return;
    }
    mConnectionStatus = ConnectionStatus.Connected;
    // Replaces the whole product list; any product that ParseProduct rejects is left out.
    mInAppProducts = iSkuInfoList.Select( ParseProduct ).Where( _product => _product != null ).ToArray();
    // Listeners get the new list before the owned purchases are reported, so those purchases can
    // already be found in it.
    OnProductsListUpdated(mInAppProducts);

    if ( isDebugBuild )
    foreach (var product in mInAppProducts)
    {
      UnityEngine.Debug.Log("Product Loaded: " + product.name + " " + product.platformSpecificId);
    }

    // Purchases the store still reports as owned are raised again as ProductPurchaseReceived, the
    // same event a new purchase raises. A purchase with no matching product ends the loop, so
    // later purchases in this list are not reported in this pass.
    if (iPurchaseList != null && iPurchaseList.Count > 0)
    {
      foreach (var _purchase in iPurchaseList)
      {
        var purchasedProduct = mInAppProducts.FirstOrDefault( _item => _item.platformSpecificId.Equals(_purchase.productId) );
        if (purchasedProduct == null)
        {
          UnityEngine.Debug.LogError("InAppAndroidCommunication: Unable to locate Purchase.sku matched product" + _purchase.productId);
          return;
        }
        UnityEngine.Debug.Log("InAppPrimeAndroid: Purchase received " + purchasedProduct.name );
        // Calls the base class's InAppProduct overload, not the GooglePurchase handler below.
        OnProductPurchased(purchasedProduct);
      }
    }

  }
  /// <summary>
  /// Maps a consumed purchase back to its product and passes the raw receipt JSON and signature to
  /// analytics before raising ProductConsumeReceived.
  /// </summary>
  private void OnProductConsumed(GooglePurchase iPurchase)
  {
    var consumedProduct = mInAppProducts.FirstOrDefault(_item => _item.platformSpecificId.Equals(iPurchase.productId));
    if (consumedProduct == null)
    {
      UnityEngine.Debug.LogError("InAppAndroidCommunication: Unable to locate Purchase.sku matched product" + iPurchase.productId);
      return;
    }
    UnityEngine.Debug.Log("Consume received " + consumedProduct.name);
    AnalyticsManager.RecordAndroidInApp( consumedProduct, iPurchase.originalJson, iPurchase.signature );
    OnProductConsumed(consumedProduct);
  }

  /// <summary>
  /// Handles a new purchase from purchaseSucceededEvent. The product is looked up by id in the last
  /// loaded inventory, and a purchase with an unknown id is only logged.
  /// </summary>
  private void OnProductPurchased(GooglePurchase iPurchase)
  {
    var consumedProduct = mInAppProducts.FirstOrDefault(_item => _item.platformSpecificId.Equals(iPurchase.productId));
    if (consumedProduct == null)
    {
      UnityEngine.Debug.LogError("InAppAndroidCommunication: Unable to locate Purchase.sku matched product" + iPurchase.productId);
      return;
    }
    UnityEngine.Debug.Log("Purchase received " + consumedProduct.name);
    OnProductPurchased(consumedProduct);
  }
}
