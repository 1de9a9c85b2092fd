/*
 * Runs a server check before a purchase and decides whether the purchase is blocked.
 * checkPaymentLimit starts a coroutine that sends the commodity id and then shows one of three
 * things. A status other than 1 shows the limit dialog, and the purchase is always blocked. Status
 * 1 with a positive limit shows the agreement dialog, and the purchase is blocked unless the user
 * agrees. Otherwise no dialog is shown. isChecking rejects overlapping checks, and isAgreed
 * carries the agreement answer back to the coroutine.
 */
using UnityEngine;
using System.Collections;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Service;
using Garberex.Utility;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene
{
	public class PaymentLimitManager : SingletonMonoBehaviour<PaymentLimitManager>
	{
		#region Inspector variable
		[SerializeField]
		private GameObject dialogContainer;
		[SerializeField]
		private GameObject prefabPaymentLimitDialog;
		[SerializeField]
		private GameObject prefabPaymentAgreementDialog;
		[SerializeField]
		private GameObject _WebViewPrefab;
		#endregion

		#region field
		/// <summary>
		/// Set when a check starts and cleared before each later exit, so only one check runs at a
		/// time.
		/// </summary>
		private bool isChecking;
		/// <summary>
		/// Written by the agreement dialog's handler and read right after that dialog closes.
		/// </summary>
		private bool isAgreed;
		#endregion

		#region Unity event
		void Start ()
		{
			if (dialogContainer == null)
			{
				Debug.LogError ("dialogContainer が null です");
			}
			if (this._WebViewPrefab == null)
			{
				Debug.LogError ("_WebViewPrefab が null です");
			}
		}
		#endregion

		#region Public method
		public void checkPaymentLimit (ShopPaymentCommodity item, PaymentCheckLimitDelegate callback)
		{
			StartCoroutine (checkPaymentLimitCR (item, callback));
		}
		#endregion

		#region private method
		private IEnumerator checkPaymentLimitCR (ShopPaymentCommodity item, PaymentCheckLimitDelegate callback)
		{
			if (isChecking == true)
			{
				Debug.LogWarning ("前回の課金制限チェックが完了していません");
				// A request made while another is pending is dropped, and its callback is never
				// invoked.
				yield break;
			}
			isChecking = true;

			// ShopPaymentCheckLimitService の呼び出し
			ShopPaymentCheckLimitService service = new ShopPaymentCheckLimitService ();
			service.request.commodity_id = item.id;
			ResponseCommon<ShopPaymentCheckLimit> response = null;
			// Copies the response into a local so the coroutine can read it after the request
			// finishes.
			service.ServiceCallBack += delegate(object _sender, ServiceCallBackEvent e) {
				ShopPaymentCheckLimitService me = _sender as ShopPaymentCheckLimitService;
				response = me.response.shopPaymentCheckLimit;
			};
			yield return ServerConnectionManager.Instance.Request<ShopPaymentCheckLimit> (service);

			// 購入制限状態チェック
			bool isLimited = false;
			if (response == null)
			{
				Debug.LogError ("ShopPaymentCheckLimitService のレスポンスが null です");
				isChecking = false;
				yield break;
			}
			if (response.result == 0)
			{
				if (response.data.status == 1)
				{
					Debug.Log ("購入可能");
				}
				else
				{
					// 課金制限
					Debug.Log ("購入制限されています");
					isLimited = true;
				}
			}
			else
			{
				// On a non-zero result the error dialog is shown and the callback is not invoked.
				yield return StartCoroutine (ServerConnectionManager.Instance.showErrorDialog (response));
				isChecking = false;
				yield break;
			}

			// 課金制限ダイアログ
			if (isLimited)
			{
				yield return showLimitedDialog (response.data.limited);
			}
			// 同意画面
			else if (response.data.limited > 0)
			{
				yield return showAgreementDialog ();
				// Agreeing clears the block. For example, with status 1 and limited 5000,
				// cancelling leaves isLimited true.
				isLimited = isAgreed == false;
			}

			isChecking = false;
			// isLimited is false only when the status is 1 and either limited is 0 or less or the
			// user agreed.
			callback.Invoke (isLimited, item);
		}

		private IEnumerator showLimitedDialog (int limitedYen)
		{
			bool isResponded = false;
			GameObject prefab = NGUITools.AddChild (dialogContainer, prefabPaymentLimitDialog);
			if(null == prefab){
				yield break;
			}

			PaymentLimitDialog dialog = prefab.GetComponent<PaymentLimitDialog>();
			if(null == dialog)
			{
				yield break;
			}

			dialog.OnSelect += delegate(bool submit) 
			{
				isResponded = true;
				dialog.Close();
			};
			dialog.Open(limitedYen);

			// Waits for either button. Both buttons only close the dialog, because the block was
			// already decided.
			yield return new WaitUntil (() => isResponded);
		}

		private IEnumerator showAgreementDialog ()
		{
			bool isResponded = false;
			GameObject prefab = NGUITools.AddChild (dialogContainer, prefabPaymentAgreementDialog);
			if(null == prefab){
				yield break;
			}

			PaymentAgreementDialog dialog = prefab.GetComponent<PaymentAgreementDialog>();
			if(null == dialog)
			{
				yield break;
			}

			dialog.OnSelect += delegate(bool submit) 
			{
				isResponded = true;
				if (submit)
				{
					isAgreed = true;
				}
				else
				{
					isAgreed = false;
				}
				dialog.Close();
			};
			dialog.OnOpenRegulation += delegate() 
			{
				// Opens the terms page on top without ending the wait for the agreement answer.
				StartCoroutine (showRegulationWebview ());
			};
			dialog.Open();

			yield return new WaitUntil (() => isResponded);
		}

		private IEnumerator showRegulationWebview()
		{
			GameObject prefab = NGUITools.AddChild (dialogContainer, this._WebViewPrefab);
			if (null == prefab)
			{
				yield break;
			}

			Garberex.UI.WebViewPopWindow target = prefab.GetComponent<Garberex.UI.WebViewPopWindow> ();
			target.openUrl = "http://www.game.example/official/kiyaku.html";
			target.onShow ();

			// Polls once per frame until the web view reports it is closed, then destroys its
			// object.
			while (target.isClosed == false)
			{
				yield return null;
			}

			Destroy (prefab);
		}
		#endregion

		#region event handler
		public delegate void PaymentCheckLimitDelegate(bool isLimited, ShopPaymentCommodity item);
		#endregion
	}
}
