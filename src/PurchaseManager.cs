/*
 * Runs Google Play in-app purchases and has a remote server register each one, keeping unfinished
 * purchases in a local XML file until the server answers. Initialize creates the persistent
 * component, connects billing and loads the saved list. A purchase reply adds the order to
 * _purchasedList, saves it and calls Next, which takes the first entry, consumes the product and
 * posts its receipt with a 15-second timeout. The HTTP handler or the timeout then removes the
 * entry, saves the list and raises PurchaseResult with a product ID, or moves on to the next
 * entry; an empty ID means no product is granted. Restore merges owned items from the billing
 * inventory into the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SA.Common.Pattern;
using System;
using System.Xml;

public class PurchaseManager : MonoBehaviour
{
	private static string IAP_SERVER = "http://purchase-server.example/tool/purchase.php";

	/// <summary>
	/// One purchase awaiting registration; by the call sites, _eReceipt holds the purchase
	/// signature, _receipt the original purchase JSON, _tID the order ID or purchase time, and _pID
	/// the product SKU.
	/// </summary>
	class PurchaseData
	{
		public string _eReceipt = string.Empty;
		public string _receipt = string.Empty;
		public string _tID = string.Empty;
		public string _pID = string.Empty;
	}

	private static PurchaseManager _instance;

	/// <summary>
	/// Set true when a post starts and false when any HTTP reply arrives.
	/// </summary>
	private bool _waitForServer = false;
	/// <summary>
	/// Entry being registered now; Next removes it from the list before taking the next one.
	/// </summary>
	private PurchaseData _currentData;

	/// <summary>
	/// Unregistered purchases in arrival order; Next always serves index 0, and AddPurcahsedItem
	/// keeps tIDs unique.
	/// </summary>
	private List<PurchaseData> _purchasedList = new List<PurchaseData>();
	private Dictionary<string, string> _post = new Dictionary<string, string> ();

	/// <summary>
	/// True while no registration is waiting; CheckTimeout sets it false, and whichever of
	/// OnHttpResult or the timeout closes the registration first sets it true, so the other does
	/// nothing.
	/// </summary>
	private bool _registerFinished = true;

	public void Awake()
	{
		DontDestroyOnLoad (gameObject);
	}

	/// <summary>
	/// Besides finding or creating the component, the first call connects billing and loads the
	/// saved purchase list; later calls do nothing.
	/// </summary>
	public static void Initialize()
	{
		if(_instance == null)
		{
			_instance = FindObjectOfType(typeof(PurchaseManager)) as PurchaseManager;

			if(_instance == null)
			{
				GameObject parentObj = new GameObject("PurchaseManager");

				_instance = parentObj.AddComponent<PurchaseManager>();
			}
			
			_instance.Connect();
		}
	}

	public static event Action<string> PurchaseResult;
	public static event Action RestoreComplete;


//	function removePurchase : remove an element of list which has the same tID
//	parameters
//	string tID - a transaction ID of purchase thing
	private void RemovePurchase(string tID)
	{
		// The break right after Remove matters, since changing the list during foreach makes the
		// enumerator throw on its next step; only the first match is removed.
		foreach (PurchaseData purchaseData in _purchasedList) 
		{
			if (purchaseData != null) 
			{
				if (purchaseData._tID == tID) 
				{
					_purchasedList.Remove (purchaseData);
					break;
				}
			}
		}
	}

//	function save : saving to local about a list purchased
	private void Save()
	{
		// Builds purchase/list with one item element per non-null entry, its four fields as
		// attributes, and overwrites esave_p.dat with the text.
		XmlDocument doc = new XmlDocument();

		XmlElement purchase = doc.CreateElement("purchase");
		doc.AppendChild(purchase);

		XmlElement itemList = (XmlElement)purchase.AppendChild(doc.CreateElement("list"));

		for(int i = 0; i < _purchasedList.Count; i++)
		{
			if(_purchasedList[i] != null)
			{
				XmlElement item = (XmlElement)itemList.AppendChild (doc.CreateElement ("item"));

				item.SetAttribute ("e_receipt", _purchasedList[i]._eReceipt); 
				item.SetAttribute ("receipt", _purchasedList[i]._receipt); 
				item.SetAttribute ("tID", _purchasedList[i]._tID); 
				item.SetAttribute ("pID", _purchasedList[i]._pID); 

			}
		}

		Debug.Log("purchase save : " + doc.OuterXml);
		Util.WriteStringToFile(doc.OuterXml, "esave_p.dat");
	}

//	function load : loading from local about a list purchased
	public void Load()
	{
		// Clearing first means a missing file, read as null text, leaves the list empty.
		_purchasedList.Clear ();

		string xmlText = Util.ReadStringFromFile ("esave_p.dat");

		if (xmlText == null) 
		{
			print ("load purchase fail");

			return;
		}

		Debug.Log("purchase load : " + xmlText);

		XmlDocument doc = new XmlDocument();
		// A null resolver keeps the parser from fetching external resources the file may
		// reference.
		doc.XmlResolver = null;
		doc.LoadXml(xmlText);

		XmlElement purchase = doc ["purchase"];
		XmlElement itemList = purchase ["list"];

		foreach (XmlElement item in itemList.GetElementsByTagName("item")) 
		{
			string receipt = item.GetAttribute ("receipt");
			string tID = item.GetAttribute ("tID");
			string pID = item.GetAttribute ("pID");
			string eReceipt = item.GetAttribute ("e_receipt");

			// Goes through the four-argument overload, so items repeating a tID already in the
			// list are dropped.
			AddPurcahsedItem (eReceipt, receipt, tID, pID);
		}
	}

//	function addPurcahsedItem : add an element of argument to a list of purchased things
//	parameters
//	string receipt - a data of receipt
//	string tID - a transaction ID of purchase thing
//	string pID - a product ID of purchase thing
	private void AddPurcahsedItem(string receipt, string tID, string pID)
	{
		if (tID == string.Empty) 
		{
			Debug.LogError ("Transection ID is empty!!");
			return;
		}

		Debug.Log ("AddPurcahsedItem " + tID);

		AddPurcahsedItem (string.Empty, receipt, tID, pID);
	}

	private void AddPurcahsedItem(string eReceipt, string receipt, string tID, string pID)
	{
		// A repeated tID is ignored, so loading the file and then restoring from the inventory
		// never queues the same order twice.
		for (int i = 0; i < _purchasedList.Count; i++) 
		{
			if (_purchasedList [i]._tID.Equals (tID)) 
			{
				Debug.Log ("Same Transaction ID");
				return;
			}
		}

		Debug.Log ("AddPurcahsedItem " + tID);

		PurchaseData data = new PurchaseData ();

		data._eReceipt = eReceipt;
		data._receipt = receipt;
		data._tID = tID;
		data._pID = pID;

		_purchasedList.Add (data);
	}

//	function getPurcahsedItem : get an element which has the same tID
//	parameters
//	string tID - a transaction ID of purchase thing
//	return
//	PurchaseData - an element which has the same tID
	private PurchaseData GetPurcahsedItem(string tID)
	{
		// Linear search returning the first entry with a matching tID, or null.
		Debug.Log ("GetPurcahsedItem " + tID);

		for (int i = 0; i < _purchasedList.Count; i++) 
		{
			if (_purchasedList [i]._tID.Equals (tID)) 
			{
				return _purchasedList [i];
			}
		}

		return null;
	}

//	function next : get next element of purchase list
//	return
//	bool - return true if next element of list exists, if else return false
	public static bool Next()
	{
		// Removing the previous entry first makes each call advance; returns false once the list
		// is empty, or true after consuming the new head entry and starting its registration,
		// whose outcome arrives later in OnHttpResult or CheckTimeout.
		if (_instance._currentData != null) 
		{
			_instance._purchasedList.Remove (_instance._currentData);
			_instance._currentData = null;
		}

		if (_instance._purchasedList.Count == 0) 
		{
			return false;
		}

		_instance._currentData = _instance._purchasedList [0];

		if (_instance._currentData == null) 
		{
			return Next ();
		}

		_instance.Consume (_instance._currentData._tID, _instance._currentData._pID);
		_instance.RegistToServerAndroid (_instance._currentData._tID, _instance._currentData._pID, _instance._currentData._receipt, _instance._currentData._eReceipt);

		return true;
	}

//	function connect : connect to android destination purchase api
	private void Connect()
	{
		Debug.Log ("purchase init");

		if (!AndroidInAppPurchaseManager.Client.IsConnected) 
		{ 
			AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
			AndroidInAppPurchaseManager.Client.Connect();
		}

		// Runs immediately, without waiting for the billing setup reply.
		Load ();
	}

	/// <summary>
	/// Rebuilds the list from the file, then adds owned inventory items whose tID is not yet
	/// present; nothing is registered until Next is called.
	/// </summary>
	public static void Restore()
	{
		_instance.Load ();
		_instance.RestorePurchases ();
	}

//	function Purchase : Purchase to android destination purchase api
//	parameters
//	string SKU - a product ID of item
	public static void Purchase(string SKU)
	{
		// In the Windows editor the SKU is reported as purchased at once, with no billing call.
		if (Application.platform == RuntimePlatform.WindowsEditor) 
		{
			PurchaseResult (SKU);

			return;
		}

		AndroidInAppPurchaseManager.ActionProductPurchased += _instance.OnProductPurchased;
		AndroidInAppPurchaseManager.Client.Purchase(SKU);
	}

//	function RestorePurchases : Check purchased list of android destination purchase api
	private void RestorePurchases()
	{
		// Only purchased-state items are added, keyed by order ID, or by the purchase time as text
		// when the order ID is empty; only the disconnected branch raises RestoreComplete here.
		if (AndroidInAppPurchaseManager.Client.IsConnected) 
		{
			GooglePurchaseTemplate GPT = null;
			List<GooglePurchaseTemplate> buylist = AndroidInAppPurchaseManager.Client.Inventory.Purchases;
			for (int i = 0; i < buylist.Count; i++) 
			{
				GPT = buylist [i];

				if (GPT != null) 
				{
					Debug.Log ("Purcahsed product ==================================>");
					Debug.Log ("Token : " + GPT.Token);
					Debug.Log ("Json : " + GPT.OriginalJson);
					Debug.Log ("Signature : " + GPT.Signature);
					Debug.Log ("SKU : " + GPT.SKU);
					Debug.Log ("State : " + GPT.State);

					if (GPT.State == GooglePurchaseState.ePurchased) 
					{
						if (GPT.OrderId.Length > 0) 
						{
							AddPurcahsedItem (GPT.Signature, GPT.OriginalJson, GPT.OrderId, GPT.SKU);
						} 
						else 
						{
							AddPurcahsedItem (GPT.Signature, GPT.OriginalJson, Convert.ToString(GPT.Time), GPT.SKU);
						}
					}
				}
			}
		} 
		else if (RestoreComplete != null) 
		{
			RestoreComplete();
		}
	}

	private void OnBillingConnected(BillingResult result) 
    {
    	AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;

        if(result.IsSuccess) 
		{
			Debug.Log ("Google purchase init success");

            // Product details are requested before the finished handler is subscribed.
            AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
		}
		else
		{
			Debug.Log ("Google purchase init failed");
		}

		Debug.Log("Connection Responce: " + result.Response + " " + result.Message);
		// response code and description

		if (RestoreComplete != null) 
		{
			RestoreComplete();
		}
    }

    /// <summary>
    /// Only logs the product count and response; it changes no state.
    /// </summary>
    private void OnRetrieveProductsFinised(BillingResult result) 
    {
		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;

        if(result.IsSuccess) 
        {
            Debug.Log("Billing init complete inventory contains: " + AndroidInAppPurchaseManager.Client.Inventory.Products.Count + " products");
        }

        Debug.Log("Connection Response: " + result.Response + " " + result.Message);
        // response code and description

    }

    private void OnProductPurchased(BillingResult result) 
    {
		AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;

        if(result.IsSuccess) 
        {
            Debug.Log("Product Purchased : " + result.Purchase.SKU + "\n Full Response: " + result.Purchase.OriginalJson);
        	OnProcessingPurchasedProduct(result.Purchase);
		} 
		else 
		{
            Debug.Log("Product Purchase Failed : " + result.Response + " " + result.Message);

			// A failed purchase is reported with an empty product ID.
			if(PurchaseResult != null)
				PurchaseResult(string.Empty);
        }

        Debug.Log("Purchased Responce: " + result.Response + " " + result.Message);
    }

    // get the purchased product
    private void OnProcessingPurchasedProduct(GooglePurchaseTemplate Purchase) 
    {
		Debug.Log ("Purchased ==================================>");
		Debug.Log ("OrderId : " + Purchase.OrderId);
		Debug.Log ("Json : " + Purchase.OriginalJson);
		Debug.Log ("PayLoad : " + Purchase.DeveloperPayload);
		Debug.Log ("SKU : " + Purchase.SKU);
		Debug.Log ("Signature : " + Purchase.Signature);
		Debug.Log ("Token : " + Purchase.Token);

		// A null or empty order ID falls back to the purchase time as the transaction ID.
		if (Purchase.OrderId != null && Purchase.OrderId.Length > 0) 
		{
			AddPurcahsedItem (Purchase.Signature, Purchase.OriginalJson, Purchase.OrderId, Purchase.SKU);
		} 
		else 
		{
			AddPurcahsedItem (Purchase.Signature, Purchase.OriginalJson, Convert.ToString(Purchase.Time), Purchase.SKU);
		}
		// Clearing _currentData keeps Next from dropping whatever entry was current, and saving
		// first lets the new purchase survive a restart before the server answers.
		_currentData = null;
		Save ();
		Next ();
    }

	/// <summary>
	/// Consumes by SKU only if the inventory holds a purchased item with that SKU, and only for the
	/// first match; otherwise nothing is sent.
	/// </summary>
	public void Consume(string tID, string pID)
	{
		Debug.Log ("Consume : " + pID);
		GooglePurchaseTemplate GPT = null;
		List<GooglePurchaseTemplate> buylist = AndroidInAppPurchaseManager.Client.Inventory.Purchases;
		for (int i = 0; i < buylist.Count; i++) 
		{
			GPT = buylist [i];

			if (GPT != null && GPT.State == GooglePurchaseState.ePurchased && GPT.SKU.Equals(pID)) 
			{
				AndroidInAppPurchaseManager.ActionProductConsumed += OnProductConsumed;
				AndroidInAppPurchaseManager.Client.Consume(pID);
				break;
			}
		}
	}

	/// <summary>
	/// Logs the outcome only; the purchase list and events are not affected.
	/// </summary>
	private void OnProductConsumed(BillingResult result) {

		AndroidInAppPurchaseManager.ActionProductConsumed -= OnProductConsumed;

        if(result.IsSuccess) 
		{
			Debug.Log ("Product consume success");
		} 
		else 
		{
			Debug.Log("Product Cousume Failed : " + result.Response + " " + result.Message);
        }

        Debug.Log("Cousume Responce: " + result.Response + " " + result.Message);
    }

	/// <summary>
	/// Fills the reused post with fixed game, market and price fields plus the purchase's receipt,
	/// signature, tID and pID, and starts the timeout before posting.
	/// </summary>
	private void RegistToServerAndroid(string tID, string pID, string receipt, string eReceipt)
	{
		Debug.Log ("RegistToServer" + System.Environment.NewLine + receipt);
		_waitForServer = true;

		_post.Clear ();
		_post["game"] = "3";
		_post["market"] = "2";
		_post["price"] = "2";
		_post["receipt"] = receipt;
		_post["signature"] = eReceipt;
		_post ["t_id"] = tID;
		_post ["p_id"] = pID;
		StartCoroutine (CheckTimeout (tID, pID));
		HttpManager.Post (-1, IAP_SERVER, _post, OnHttpResult);
	}

	/// <summary>
	/// Waits 15 seconds of unscaled time, so a paused timeScale does not delay it; if still
	/// unfinished, it drops the entry and FinishPurchase saves the list and reports pID.
	/// </summary>
	IEnumerator CheckTimeout(string tID, string pID)
	{
		_registerFinished = false;

		yield return new WaitForSecondsRealtime (15f);

		if (!_registerFinished) 
		{
			_registerFinished = true;

			RemovePurchase (tID);
			FinishPurchase (pID);
		}
	}

	private void FinishPurchase(string productID)
	{
		Save ();

		if(PurchaseResult != null)
			PurchaseResult(productID);
	}

	private void OnHttpResult(int id, HttpManager.HttpParam result)
	{
		// A reply arriving after the timeout already closed the registration is ignored.
		if(_registerFinished)
			return;

		_waitForServer = false;

		// On an HTTP error the registration closes and an empty ID is reported; the entry stays in
		// the list and the file.
		if(result._error)
		{
			//응답 실패
			_registerFinished = true;

			if(PurchaseResult != null)
				PurchaseResult(string.Empty);

			return;
		}
		// Replies under five characters are dropped without closing the registration, leaving the
		// timeout to finish it.
		if (result._result.Length < 5)
		{
			return;
		}

		_registerFinished = true;

		NanoXMLDocument doc = new NanoXMLDocument(result._result);
		if(doc == null)
			return;
		if(doc.RootNode == null)
			return;

		int msg = doc.RootNode.GetAttributeInt("msg");
		string tID = doc.RootNode.GetAttributeText("t_id");
		string productID = doc.RootNode.GetAttributeText ("p_id");

		// A positive multiple of three, such as 3 or 6, removes the entry and reports productID;
		// any other value, such as 0, 4 or -3, removes it, saves, and moves on to the next entry,
		// reporting an empty ID once the list is empty.
		if(msg > 0 && msg % 3 == 0)
		{
			RemovePurchase (tID);
			FinishPurchase(productID);
		}
		else
		{
			RemovePurchase (tID);
			Save ();
			if(!Next ())
			{
				if(PurchaseResult != null)
					PurchaseResult(string.Empty);
			}
		}

	}
}
