/*
 * Runs the jewel shop purchases through Unity IAP with this component as the store listener. Start
 * registers seven consumable products and begins initialization. OnInitialized keeps the
 * controller and sets InitializeFinished, while OnInitializeFailed sets PurchasFailed and reports
 * a message. Buy needs the controller that only OnInitialized sets, so it must wait for
 * InitializeFinished. After a Buy, either ProcessPurchase or OnPurchaseFailed delivers one result
 * to the stored callback through Complete.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using System;
using System.Linq;

/// <summary>
/// ジュエルショップの課金処理。ストアの初期化を Start で始め、Buy で index 番目のパックを購入する。
/// 結果はストアの答えのまま返す: 初期化に失敗すれば PurchasFailed、購入に失敗すれば
/// (null, エラー文言) を返す。
/// </summary>
public class BelririxIAP : MonoBehaviour, IStoreListener
{
	// ItemSet_01..ItemSet_07 に対応する商品ID
	static readonly string[] ProductIds = Enumerable.Range(1, 7).Select(n => string.Format("jewel_{0:00}", n)).ToArray();

	public Action<string> OnInitializeFailedCb;
	public bool InitializeFinished { get; private set; }
	public bool PurchasFailed { get; private set; }

	IStoreController controller;
	/// <summary>
	/// Holds only the callback of the latest Buy. Calling Buy again before a result arrives
	/// replaces it.
	/// </summary>
	Action<PurchaseEventArgs, string> onBuyComplete;
	string payload;

	void Start()
	{
		var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (var id in ProductIds) {
			builder.AddProduct(id, ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	/// <summary>
	/// The index is zero-based into ProductIds: Buy(0, ...) buys "jewel_01" and Buy(6, ...) buys
	/// "jewel_07". Any other index throws IndexOutOfRangeException.
	/// </summary>
	public void Buy(int index, Action<PurchaseEventArgs, string> onComplete, string playerUniqId)
	{
		onBuyComplete = onComplete;
		payload = playerUniqId;
		controller.InitiatePurchase(ProductIds[index]);
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		this.controller = controller;
		InitializeFinished = true;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		PurchasFailed = true;
		if (OnInitializeFailedCb != null) {
			// The size tag is Unity rich text, so the failure reason shows in smaller type on a
			// second line.
			OnInitializeFailedCb("決済システムの初期化に失敗しました。\n<size=20>(" + error + ")</size>");
		}
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		Complete(e, null);
		// Returning Complete tells Unity IAP the transaction is finished at once, so the store
		// does not deliver it again on the next launch.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Complete(null, "購入に失敗しました\n<size=20>(" + reason + ")</size>");
	}

	void Complete(PurchaseEventArgs e, string errorCode)
	{
		// The callback is cleared before it runs. A store event with no pending Buy then calls
		// nothing, and the callback is free to start a new Buy itself.
		var cb = onBuyComplete;
		onBuyComplete = null;
		if (cb != null) {
			cb(e, errorCode);
		}
	}
}
