/*
 * Registration call posting an empty request. It overrides authType to APP and isShowMask to false
 * instead of the base defaults of USER and true.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// Regist
	public class RegistService : ServiceBase {

		public Request request = new Request();

		/// <summary>
		/// Has no fields, so requestData returns an object with nothing in it.
		/// </summary>
		public class Request
		{
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<Regist> regist;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/startup/regist";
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
				return response.regist;
			}
			set
			{
				// The as cast leaves regist null for a value of any other type.
				response.regist = value as ResponseCommon<Regist>;
			}
		}

		public override ServiceType type
		{
			get
			{
				return ServiceType.POST;
			}
		}

		public override AuthType authType
		{
			get
			{
				return AuthType.APP;
			}
		}

		public override bool isShowMask 
		{
			get
			{
				return false;
			}
		}
	}
}
