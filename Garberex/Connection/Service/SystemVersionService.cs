/*
 * System update check that posts version and platform strings and keeps the reply in
 * response.system_version. It uses the APP auth type instead of the base USER.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// システムアップデートチェック
	public class SystemVersionService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			/// <summary>
			/// Both fields are strings that stay null until the caller fills them.
			/// </summary>
			public string version;
			public string platform;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<SystemVersion> system_version;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/system/version";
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
				return response.system_version;
			}
			set
			{
				response.system_version = value as ResponseCommon<SystemVersion>;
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
				// Among the services shown, only this one and RegistService override authType.
				return AuthType.APP;
			}
		}
	}
}
