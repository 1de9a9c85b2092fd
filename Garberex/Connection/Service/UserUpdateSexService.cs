/*
 * Describes the sex update: a POST with sex as an integer, and the reply kept in response.response
 * as a ResponseCommon of UserUpdateSex.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 性別更新
	public class UserUpdateSexService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public int sex;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<UserUpdateSex> response;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/user/update_sex";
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
				response.response = value as ResponseCommon<UserUpdateSex>;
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
