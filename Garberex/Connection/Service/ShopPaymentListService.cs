/*
 * Describes the payment shop list call: a GET whose empty Request class sends no parameters, with
 * the reply kept in response.shopPaymentList for the service base to read.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 課金ショップ情報
	public class ShopPaymentListService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<ShopPaymentList> shopPaymentList;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/shop/payment/list";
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
				return response.shopPaymentList;
			}
			set
			{
				// A value that is not a ResponseCommon<ShopPaymentList> is stored as null by the
				// as cast.
				response.shopPaymentList = value as ResponseCommon<ShopPaymentList>;
			}
		}

		public override ServiceType type
		{
			get
			{
				return ServiceType.GET;
			}
		}
	}
}
