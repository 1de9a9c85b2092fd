/*
 * Regular shop list call sent as GET. The request class has no fields, and the reply lands in
 * response.shopCommonList.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 通常ショップ情報
	public class ShopCommonListService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<ShopCommonList> shopCommonList;
		}

		/// <summary>
		/// Just calls the base, so the event is raised, or a warning logged, exactly as in
		/// ServiceBase.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/shop/common/list";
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
				return response.shopCommonList;
			}
			set
			{
				response.shopCommonList = value as ResponseCommon<ShopCommonList>;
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
