/*
 * Describes a POST to /api/startup/continue that is signed as a LOGIN call. The manager therefore
 * sends User-id, Login-auth, App-version and timestamp headers built from user_id, user_token and
 * app_secret.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class ContinueService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public ContinueService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/startup/continue";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		public override object responseData {
			get{ return this.response._continue; }
			set{ 
				this.response._continue = value as ResponseCommon<Continue>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}
		/// <summary>
		/// Overrides the default so that CreateAuthHeaders takes its LOGIN branch. The empty
		/// Request is still sent as the body {}.
		/// </summary>
		public override AuthType authType {
			get {
				return AuthType.LOGIN;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/startup/continue
	/// </summary>
	public class Request{
		public Request() { }
	}


	public class Response{
		public ResponseCommon<Continue> _continue;
	}
	}
}
