/*
 * Describes the name update: a POST with the new name string, and the reply kept in
 * response.response as a ResponseCommon of UserUpdateName.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 名前更新
	public class UserUpdateNameService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public string name;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<UserUpdateName> response;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/user/update_name";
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
				return response.response;
			}
			set
			{
				// A value of any other type is stored as null by the as cast.
				response.response = value as ResponseCommon<UserUpdateName>;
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
