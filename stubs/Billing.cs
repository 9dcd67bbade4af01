// Stand-in for the Android in-app billing plugin (AndroidInAppPurchaseManager, its client, inventory
// and results: BillingResult, GooglePurchaseTemplate, GooglePurchaseState). Not the real service:
// setup succeeds and a purchase answers unpaid. Only a test's own call to PayNextPurchase() makes the
// next purchase paid; a paid purchase gets a new order id and stays in the inventory as ePurchased
// until consumed. Every callback arrives on a later frame.
using System;
using System.Collections.Generic;

public enum GooglePurchaseState
{
	ePurchased
}

public class GooglePurchaseTemplate
{
	public string OrderId = string.Empty;
	public string OriginalJson = string.Empty;
	public string DeveloperPayload = string.Empty;
	public string SKU = string.Empty;
	public string Signature = string.Empty;
	public string Token = string.Empty;
	public long Time;
	public GooglePurchaseState State;
}

public class BillingResult
{
	public const int OK = 0;
	/// <summary>
	/// Response 1 marks an unpaid purchase in this stub; in Google Play billing, 1 is the code for
	/// a purchase the user cancelled.
	/// </summary>
	public const int UNPAID = 1;
	public const int NOT_OWNED = 8;

	public bool IsSuccess;
	public int Response;
	public string Message;
	public GooglePurchaseTemplate Purchase;

	public BillingResult(int response, string message, GooglePurchaseTemplate purchase)
	{
		IsSuccess = response == OK;
		Response = response;
		Message = message;
		Purchase = purchase;
	}
}

public class AndroidInventory
{
	public List<GooglePurchaseTemplate> Purchases = new List<GooglePurchaseTemplate>();
	public List<string> Products = new List<string>();
}

public class AndroidInAppPurchaseManager
{
	public static event Action<BillingResult> ActionBillingSetupFinished;
	public static event Action<BillingResult> ActionRetrieveProducsFinished;
	public static event Action<BillingResult> ActionProductPurchased;
	public static event Action<BillingResult> ActionProductConsumed;

	private static AndroidInAppPurchaseManager _client;
	private static bool _payNextPurchase = false;

	private bool _connected = false;
	private AndroidInventory _inventory = new AndroidInventory();

	public static AndroidInAppPurchaseManager Client
	{
		get
		{
			if(_client == null)
			{
				_client = new AndroidInAppPurchaseManager();
			}
			return _client;
		}
	}

	// For tests only: makes the next Purchase paid. Nothing in the host or the game calls it.
	public static void PayNextPurchase()
	{
		_payNextPurchase = true;
	}

	public bool IsConnected
	{
		get { return _connected; }
	}

	public AndroidInventory Inventory
	{
		get { return _inventory; }
	}

	public void Connect()
	{
		// Setup always succeeds here on the next frame, unlike the real plugin, whose setup can
		// fail when no billing service is available.
		UnityEngine.Engine.Later(() => {
			_connected = true;
			if(ActionBillingSetupFinished != null)
			{
				ActionBillingSetupFinished(new BillingResult(BillingResult.OK, "Setup successful", null));
			}
		});
	}

	public void RetrieveProducDetails()
	{
		// Reports success but adds nothing to the inventory's Products list.
		UnityEngine.Engine.Later(() => {
			if(ActionRetrieveProducsFinished != null)
			{
				ActionRetrieveProducsFinished(new BillingResult(BillingResult.OK, "Products retrieved", null));
			}
		});
	}

	public void Purchase(string sku)
	{
		BillingResult result;
		if(_payNextPurchase)
		{
			_payNextPurchase = false;

			GooglePurchaseTemplate purchase = new GooglePurchaseTemplate();
			purchase.OrderId = "GPA." + Guid.NewGuid().ToString("N");
			purchase.SKU = sku;
			purchase.Token = Guid.NewGuid().ToString("N");
			purchase.Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			purchase.State = GooglePurchaseState.ePurchased;
			purchase.OriginalJson = string.Format("{{\"orderId\":\"{0}\",\"productId\":\"{1}\",\"purchaseTime\":{2},\"purchaseState\":0,\"purchaseToken\":\"{3}\"}}", purchase.OrderId, purchase.SKU, purchase.Time, purchase.Token);
			_inventory.Purchases.Add(purchase);

			result = new BillingResult(BillingResult.OK, "Purchased", purchase);
		}
		else
		{
			result = new BillingResult(BillingResult.UNPAID, "Unpaid", null);
		}

		UnityEngine.Engine.Later(() => {
			if(ActionProductPurchased != null)
			{
				ActionProductPurchased(result);
			}
		});
	}

	public void Consume(string sku)
	{
		GooglePurchaseTemplate consumed = _inventory.Purchases.Find(p => p.State == GooglePurchaseState.ePurchased && p.SKU == sku);
		BillingResult result;
		if(consumed != null)
		{
			_inventory.Purchases.Remove(consumed);
			result = new BillingResult(BillingResult.OK, "Consumed", consumed);
		}
		else
		{
			result = new BillingResult(BillingResult.NOT_OWNED, "Not owned: " + sku, null);
		}

		UnityEngine.Engine.Later(() => {
			if(ActionProductConsumed != null)
			{
				ActionProductConsumed(result);
			}
		});
	}
}
