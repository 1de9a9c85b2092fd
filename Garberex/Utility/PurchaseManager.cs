/*
 * Runs the store's billing calls as coroutines and reports their results. Initialize, Restore and
 * Purchase each clear their own flag and start a coroutine that waits one frame, calls Store, then
 * sets the flag and raises events. A caller therefore starts a request and polls
 * purchaseInitialised, restoreCompleted or purchaseCompleted. Restore hands back its results
 * through RestoreInfoList instead of an event. savePurchaseData and isIncompletePurchase share one
 * saved record, and saving a Completed record also consumes that product at the store.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Billing;
using Garberex.Connection.Model;
using Garberex.Data.User;

namespace Garberex.Utility
{
	/// <summary>
	/// 課金 (ストアとのやりとり)
	/// ストアの応答は次のフレームで返り、結果はイベントとフラグで通知します。
	/// </summary>
	public class PurchaseManager : SingletonMonoBehaviourAuto<PurchaseManager>
	{
		/// <summary>
		/// 最後の課金の記録
		/// </summary>
		const string SAVE_FILENAME = "PurchaseData.dat";

		/// <summary>
		/// 未消費の購入 (リストア)
		/// </summary>
		public class RestoreInfo
		{
			public string product_id;
			public string purchase_data;
			public string signature;
		}

		/// <summary>初期化失敗 (商品情報が取れない)</summary>
		public event Action<string> PurchaseRejectEvent;
		/// <summary>初期化成功</summary>
		public event Action<string> PurchaseAcceptEvent;
		/// <summary>購入成功 (purchase_data, signature)</summary>
		public event Action<string, string> PurchaseSuccessEvent;
		public event Action<string> PurchaseFailedEvent;
		public event Action<string> PurchaseCancelEvent;

		/// <summary>
		/// Each flag means the request has finished, not that it worked: purchaseInitialised
		/// becomes true after a reject too, and purchaseCompleted becomes true after a cancel or a
		/// failure.
		/// </summary>
		public bool purchaseInitialised { get; private set; }
		public bool purchaseCompleted { get; private set; }
		public bool restoreCompleted { get; private set; }

		/// <summary>
		/// This list is replaced as a whole when a restore finishes and is never added to in place,
		/// so a list taken earlier keeps its old entries. Before any restore, it is empty.
		/// </summary>
		public List<RestoreInfo> RestoreInfoList { get; private set; } = new List<RestoreInfo>();

		public void Initialize(string[] productIds)
		{
			purchaseInitialised = false;
			StartCoroutine(initializeCR(productIds));
		}

		IEnumerator initializeCR(string[] productIds)
		{
			yield return null;

			string message;
			if (Store.Initialize(productIds, out message))
			{
				if (PurchaseAcceptEvent != null) PurchaseAcceptEvent(message);
			}
			else
			{
				if (PurchaseRejectEvent != null) PurchaseRejectEvent(message);
			}
			// This is set only after the accept or reject handler has returned, so a handler that
			// reads purchaseInitialised still sees false.
			purchaseInitialised = true;
		}

		/// <summary>
		/// 支払い済みで未消費の購入を RestoreInfoList に集めます
		/// </summary>
		public void Restore()
		{
			restoreCompleted = false;
			StartCoroutine(restoreCR());
		}

		IEnumerator restoreCR()
		{
			yield return null;

			var list = new List<RestoreInfo>();
			foreach (var purchase in Store.Restore())
			{
				list.Add(new RestoreInfo
				{
					product_id = purchase.ProductId,
					purchase_data = purchase.PurchaseData,
					signature = purchase.Signature,
				});
			}
			// The new list is swapped in before restoreCompleted turns true, so a caller polling
			// the flag always finds the finished list.
			RestoreInfoList = list;
			restoreCompleted = true;
		}

		/// <summary>
		/// 購入します (ストアは 1 つずつ購入するので num は使いません)
		/// </summary>
		public void Purchase(ShopPaymentCommodity commodity, int num)
		{
			purchaseCompleted = false;
			StartCoroutine(purchaseCR(commodity.in_app_billing_product_id));
		}

		IEnumerator purchaseCR(string productId)
		{
			yield return null;

			StorePurchase purchase;
			string message;
			PurchaseResult result = Store.Purchase(productId, out purchase, out message);
			// Unlike initialisation, this flag turns true before any event is raised, so the
			// handlers already see purchaseCompleted as true.
			purchaseCompleted = true;

			switch (result)
			{
				case PurchaseResult.Purchased:
					// purchase is read only in this case; every other result passes on the store's
					// message instead.
					if (PurchaseSuccessEvent != null) PurchaseSuccessEvent(purchase.PurchaseData, purchase.Signature);
					break;
				case PurchaseResult.Cancelled:
					if (PurchaseCancelEvent != null) PurchaseCancelEvent(message);
					break;
				default:
					if (PurchaseFailedEvent != null) PurchaseFailedEvent(message);
					break;
			}
		}

		/// <summary>
		/// 購入要求のあと完了していない課金があるか
		/// </summary>
		public bool isIncompletePurchase()
		{
			PurchaseData record = PersistentData.Load<PurchaseData>(SAVE_FILENAME);
			// With no saved record (null) the answer is false. Only a record still in the
			// Requested state counts as unfinished; for example, a Completed record gives false.
			return record != null && record.status == PurchaseData.Status.Requested;
		}

		/// <summary>
		/// 課金の状態を保存します。完了したものはストアで消費済みにします
		/// </summary>
		public void savePurchaseData(PurchaseData.Status status, string product_id, string signature, string purchase_data, int price, string order_id, string message)
		{
			PersistentData.Save(new PurchaseData
			{
				status = status,
				product_id = product_id,
				signature = signature,
				purchase_data = purchase_data,
				price = price,
				order_id = order_id,
				message = message,
			}, SAVE_FILENAME);

			// Only the Completed status consumes the product; any other status is just saved.
			if (status == PurchaseData.Status.Completed)
			{
				Store.Consume(product_id);
			}
		}
	}
}
