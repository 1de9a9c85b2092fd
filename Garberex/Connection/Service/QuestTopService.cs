/*
 * Quest list call sent as GET with an empty request object; its reply is kept in response.questTop
 * through responseData.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// クエスト一覧
	public class QuestTopService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<QuestTop> questTop;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			// Only forwards to the base, which raises ServiceCallBack or logs a warning when
			// nothing is subscribed.
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/quest/top";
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
				return response.questTop;
			}
			set
			{
				response.questTop = value as ResponseCommon<QuestTop>;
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
