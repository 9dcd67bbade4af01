/*
 * Shop panel with three purchase slots mapped to shop entries 1 to 3. Start fills in prices and
 * hooks the purchase event, Initialize fills in food amounts for the current round, Buy starts a
 * store purchase, and PurchaseResult credits food when the event fires.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

//! 상점
public class ShopUI : MonoBehaviour
{
	[SerializeField]
	private Text[] _price = new Text[3];
	[SerializeField]
	private Text[] _value = new Text[3];

	// Use this for initialization
	void Start()
	{
		PurchaseManager.PurchaseResult += PurchaseResult;
		for (int i = 0; i < 3; i++)
		{
			ShopData shopData = DataManager.GetShopData(i + 1);
			if (shopData == null)
				continue;
			_price[i].font = StringManager.GetFont ();
			// The price is shown as cost minus one followed by ".99", so a cost of 5 gives "USD
			// 4.99".
			_price[i].text = string.Format("USD {0}.99", shopData._cost - 1);
		}

        PurchaseManager.Initialize();
	}

    void Update()
    {
    }

	void OnDestroy()
	{
		// Unhooking the static event stops it from calling this destroyed panel.
		PurchaseManager.PurchaseResult -= PurchaseResult;
	}

	//! 초기화
	public void Initialize()
	{
		for (int i = 0; i < 3; i++)
		{
			ShopData shopData = DataManager.GetShopData(i + 1);
			if (shopData == null)
				continue;
			_value[i].font = StringManager.GetFont ();
			_value[i].text = Util.IntToCommaString(shopData.GetValue(UserManager.GetRound()));
		}
	}

	//! 구입
	public void Buy(int index)
	{
		ShopData shopData = DataManager.GetShopData(index);
		if (shopData == null)
			return;
        PopupManager.EnableLoadingUI();
		PurchaseManager.Purchase(shopData._pID);
	}

	public void PurchaseResult(string pID)
	{
        // The loading overlay shown by Buy is hidden first, even when the product id matches no
        // entry.
        PopupManager.DisableLoadingUI();
		ShopData shopData = DataManager.GetShopData(pID);
		if (shopData == null)
			return;

        long amount = shopData.GetValue(UserManager.GetRound());

		UserManager.AddFood(amount);
		UserManager.Save();
        
		PopupManager.OKPopup(0, "shop_success", null);
        Analytics.Transaction(pID, (int)shopData._cost, "USD", null, null);
	}

    //! 닫기
    public void Close()
    {
        gameObject.SetActive(false);
    }
}
