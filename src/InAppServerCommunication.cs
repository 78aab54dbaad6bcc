/*
 * Defines the store product record and the abstract store connection the game talks to. Create
 * picks the Android billing class on Android and the stub elsewhere. The base constructor listens
 * for network status changes and calls Connect whenever the network is verified and the subclass
 * reports Disconnected. Subclasses fill mInAppProducts and report results through the protected On
 * helpers, which raise the public events only when something is subscribed.
 */
using UnityEngine;
using Assets.Scripts.Network;

/// <summary>
/// One store product. Which of the type-specific fields are set depends on inAppType.
/// </summary>
public class InAppProduct
{
  public string name;
  public string platformSpecificId;
  public float price;
  public string currencyCode;
  public string currencySymbol;

  public InAppType inAppType;
  /// <summary>
  /// Holds the gem count for Gems products and 1 for Chest products; other types leave it at zero.
  /// </summary>
  public int inAppValue;
  public string packName;
  public ChestType chestType; 

  public enum InAppType
  {
    Undefined,
    Gems,
    Character,
    Pack,
    Chest
  }
}
public abstract class InAppServerCommunication
{
  /// <summary>
  /// Stays null until a subclass loads the inventory, so inAppProducts can return null before then.
  /// </summary>
  protected InAppProduct[] mInAppProducts;
  public enum ConnectionStatus
  {
    Disconnected,
    EstablishingConnection,
    Connected
  }

  public abstract InAppProduct[] inAppPlaceholderProducts { get; }
  public  InAppProduct[] inAppProducts
  {
    get
    {
      return mInAppProducts;
    }
  }

  public abstract ConnectionStatus connectionStatus { get; }

  public abstract void Connect();
  public abstract void ReloadInventory();
  public abstract void TryPurchaseProduct(InAppProduct iProduct);
  public abstract void TryConsumeProduct(InAppProduct iPurchasedProduct);
  
  public event System.Action<InAppProduct[]> ProductsListUpdated;
  public event System.Action<InAppProduct> ProductPurchaseReceived;
  public event System.Action<InAppProduct> ProductConsumeReceived;
  public event System.Action TransactionError;
  

  /// <summary>
  /// Runs before the subclass constructor body. It reacts to the current network state at once as
  /// well as to later changes.
  /// </summary>
  public InAppServerCommunication()
  {
    NetworkController.networkStatusChanged += OnNetworkStatusChanged;
    OnNetworkStatusChanged(NetworkController.networkState);
  }

  public static InAppServerCommunication Create()
  {
    if (ApplicationUtils.platform == RuntimePlatform.Android)
    {
      return new InAppPrimeAndroid();
    } 
    else if (ApplicationUtils.platform == RuntimePlatform.IPhonePlayer)
    {
      return new InAppCommunicationStub();
    }
    return new InAppCommunicationStub();
  }

  /// <summary>
  /// Forces Store to Restore previously purchased ininApp.
  /// This probably should be used in some menu element, not inside the game.
  /// Relates to https://issuetracker.google.com/issues/36970328
  /// </summary>
  public virtual void RestorePurchases()
  {
  }

  protected void OnProductsListUpdated(InAppProduct[] iAppProducts )
  {
    if (ProductsListUpdated != null)
    {
      ProductsListUpdated(iAppProducts);
    }
  }

  protected void OnProductPurchased(InAppProduct iAppProduct)
  {
    if (ProductPurchaseReceived != null)
    {
      ProductPurchaseReceived(iAppProduct);
    }
  }

  protected void OnProductConsumed(InAppProduct iAppProduct)
  {
    if (ProductConsumeReceived != null)
    {
      ProductConsumeReceived(iAppProduct);
    }
  }

  protected void OnTransactionError()
  {
    if (TransactionError != null)
    {
      TransactionError();
    }
  }

  /// <summary>
  /// Connect is only started from Disconnected. A status of EstablishingConnection or Connected
  /// ignores the report, and a status that fell back to Disconnected after a failure retries on the
  /// next verified report.
  /// </summary>
  private void OnNetworkStatusChanged(InternetReachabilityVerifier.Status iStatus)
  {
    if (iStatus != InternetReachabilityVerifier.Status.NetVerified)
    {
      return;
    }
    if (connectionStatus == ConnectionStatus.Disconnected)
    {
      Connect();
    }
  }
}
