/*
 * Stands in for the store where there is no billing: Create returns it on every platform except
 * Android. Its status stays Disconnected, it has no placeholder products, and its four calls do
 * nothing and raise no event.
 */
using UnityEngine;

public class InAppCommunicationStub : InAppServerCommunication
{
	private InAppProduct[] mInAppPlaceholderProducts;

	private ConnectionStatus mConnectionStatus = ConnectionStatus.Disconnected;

	public override  InAppProduct[] inAppPlaceholderProducts
	{
		get { return mInAppPlaceholderProducts; }
	}
	public override ConnectionStatus connectionStatus
	{
		get { return mConnectionStatus; }
	}

	public override void Connect()
	{
	}
	public override void ReloadInventory()
	{
	}
	public override void TryPurchaseProduct(InAppProduct iProduct)
	{
	}

	public override void TryConsumeProduct(InAppProduct iPurchasedProduct)
	{
	}
}
