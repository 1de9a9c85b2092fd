/*
 * Regular shop purchase call: commodity, currency type and count are posted to the shop buy path,
 * and the reply is stored in response.shopCommonBuy.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 通常ショップ購入
	public class ShopCommonBuyService : ServiceBase {

		/// <summary>
		/// Created once per service instance, so the fields set on it before sending are what
		/// requestData returns.
		/// </summary>
		public Request request = new Request();

		public class Request
		{
			public int commodity_id;
			public int currency_type;
			public int num;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<ShopCommonBuy> shopCommonBuy;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/shop/common/buy";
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
				return response.shopCommonBuy;
			}
			set
			{
				// Any value that is not a ResponseCommon of ShopCommonBuy sets the field to null.
				response.shopCommonBuy = value as ResponseCommon<ShopCommonBuy>;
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
