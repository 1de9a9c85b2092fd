/*
 * Describes the tutorial progress update: a POST with the step number, and the reply kept in
 * response.response as a ResponseCommon of UserUpdateTutorialStep.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// チュートリアル進行更新
	public class UserUpdateTutorialService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public int step;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<UserUpdateTutorialStep> response;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/user/update_tutorial";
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
				response.response = value as ResponseCommon<UserUpdateTutorialStep>;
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
