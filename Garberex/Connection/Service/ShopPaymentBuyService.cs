/*
 * Paid shop purchase call that posts a commodity id with a payment type plus payment data and
 * signature strings, storing the reply in response.shopPaymentBuy.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 課金ショップ購入
	public class ShopPaymentBuyService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public int commodity_id;
			public int payment_type;
			/// <summary>
			/// These two strings start as null unless the caller sets them.
			/// </summary>
			public string payment_data;
			public string payment_signature;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<ShopPaymentBuy> shopPaymentBuy;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/shop/payment/buy";
			}
		}
		public override object requestData
		{
			get
			{
				return request;
			}
		}

		public override object responseData
		{
			get
			{
				return response.shopPaymentBuy;
			}
			set
			{
				// A value of a mismatched type stored here becomes null through the as cast.
				response.shopPaymentBuy = value as ResponseCommon<ShopPaymentBuy>;
			}
		}

		public override ServiceType type
		{
			get
			{
				return ServiceType.POST;
			}
		}
	}
}
