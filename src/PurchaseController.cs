/*
 * Runs at startup: it picks the UI language from the system language and sets the ObscuredPrefs
 * crypto key. It then starts cheat detection and initialises Unibill. When the biller is ready, it
 * passes the price of the support item to the UI. A UI purchase event starts that purchase, and a
 * completed purchase marks the player as supported, refreshes the level's support mode and calls
 * the purchase-window button handler.
 */
using UnityEngine;
using Unibill;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;

public class PurchaseController : MonoBehaviour
{
	public UIController uiController;
	public PlayerController player;
	public string CryptoKey;

	void Start()
	{
		switch (Application.systemLanguage)
		{
		case SystemLanguage.Russian :
		case SystemLanguage.Ukrainian :
		case SystemLanguage.Belarusian :
			Localization.language = "Russian";
			break;
		default :
			Localization.language = "English";
			break;
		}
		
		// Applies to later ObscuredPrefs reads and writes, including PlayerController's coins and
		// isSupported values.
		ObscuredPrefs.SetNewCryptoKey(CryptoKey);
		ObscuredCheatingDetector.StartDetection();
		Unibiller.Initialise();
	}
	
	/// <summary>
	/// OnEnable runs before Start, so the handlers are attached before Unibiller.Initialise can
	/// raise onBillerReady.
	/// </summary>
	void OnEnable()
	{
		uiController.PurchaseEvent += SupportDeveloper;
		Unibiller.onBillerReady += this.onBillerReady;
		Unibiller.onPurchaseCompleteEvent += this.onPurchaseCompleteEvent;
		Unibiller.onPurchaseFailed += this.onPurchaseFailedEvent;
		Unibiller.onTransactionsRestored += this.onTransactionsRestoredEvent;
	}

	void OnDisable()
	{
		uiController.PurchaseEvent -= SupportDeveloper;
		Unibiller.onBillerReady -= this.onBillerReady;
		Unibiller.onPurchaseCompleteEvent -= this.onPurchaseCompleteEvent;
		Unibiller.onPurchaseFailed -= this.onPurchaseFailedEvent;
		Unibiller.onTransactionsRestored -= this.onTransactionsRestoredEvent;
	}

	void onTransactionsRestoredEvent(bool obj)
	{
	}

	void onPurchaseFailedEvent(PurchaseFailedEvent obj)
	{
	}

	void onPurchaseCompleteEvent(PurchaseEvent obj)
	{
		Debug.Log("Unibiller_onPurchaseCompleteEvent: "+obj.PurchasedItem.localizedDescription);
		switch (obj.PurchasedItem.Id)
		{
		// Only this item id triggers an effect; other ids are only logged.
		case "support_developer" :
			SupportDeveloperCallback();
			break;
		}
	}

	void onBillerReady(UnibillState state)
	{
		foreach (var item in Unibiller.AllPurchasableItems)
		{
			Debug.Log(item.Id);
			Debug.Log(item.isoCurrencySymbol);
			Debug.Log(item.localizedPriceString);
			switch (item.Id)
			{
			case "support_developer" :
				// For example, a price of 0.99 in USD becomes "0.99 USD".
				uiController.PreparePurchaseData(item.priceInLocalCurrency.ToString() + " " + item.isoCurrencySymbol);
				break;
			}
		}
		Debug.Log(state);
	}

	public void SupportDeveloper()
	{
		Debug.Log("Call native buy dialog for product!");
		Unibiller.initiatePurchase("support_developer", string.Empty);
	}

	protected void SupportDeveloperCallback()
	{
		// The setter writes the flag without saving; PlayerSaveAll flushes it on quit. A
		// LevelController must exist in the scene.
		player.IsSupported = true;
		FindObjectOfType<LevelController>().UpdateSupportMode();
		uiController.Button_OnClick_ShowPurchaseWindow();
	}
}
