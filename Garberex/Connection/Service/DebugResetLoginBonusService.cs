/*
 * Describes the POST debug call that resets the login bonus, with an empty request body. The url,
 * type, requestData and responseData overrides are all this class adds, and the reply is held in
 * response.debugResetLoginBonus.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class DebugResetLoginBonusService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<DebugResetLoginBonus> debugResetLoginBonus;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/debug/startup/reset_login_bonus";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.debugResetLoginBonus;
			}
			set {
				// Because the setter uses as, a value of another type leaves the field null rather
				// than raising an exception.
				this.response.debugResetLoginBonus = value as ResponseCommon<DebugResetLoginBonus> ;
			}
		}

		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}

		#endregion
	}
}
