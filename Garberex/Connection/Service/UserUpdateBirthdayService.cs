/*
 * Describes the birthday update: a POST with year, month and day as separate integers, sent as
 * given with no range check here, and the reply kept in response.response.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 誕生日更新
	public class UserUpdateBirthdayService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public int year;
			public int month;
			public int day;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<UserUpdateBirthday> response;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/user/update_birthday";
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
				response.response = value as ResponseCommon<UserUpdateBirthday>;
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
