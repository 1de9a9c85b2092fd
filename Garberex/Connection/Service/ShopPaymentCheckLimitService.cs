/*
 * Describes the payment limit check for the shared service base: a POST carrying commodity_id,
 * with the server's reply stored in response as a ResponseCommon of ShopPaymentCheckLimit.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 課金上限確認
	public class ShopPaymentCheckLimitService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public int commodity_id;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<ShopPaymentCheckLimit> shopPaymentCheckLimit;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/shop/payment/check_limit";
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
				return response.shopPaymentCheckLimit;
			}
			set
			{
				// The as cast leaves the field null if the value has any other type, instead of
				// throwing.
				response.shopPaymentCheckLimit = value as ResponseCommon<ShopPaymentCheckLimit>;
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
