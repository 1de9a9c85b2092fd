/*
 * Describes the POST debug set-party call for ServiceBase. No request fields are sent, and
 * responseData both reads and writes response.debugUserSetPartyModel, a
 * ResponseCommon<DebugUserSetParty>.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class DebugUserSetPartyService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<DebugUserSetParty> debugUserSetPartyModel;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/debug/user/set_party";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.debugUserSetPartyModel;
			}
			set {
				// The as cast turns a value of any other type into null, so the field can be null
				// right after assignment.
				response.debugUserSetPartyModel = value as ResponseCommon<DebugUserSetParty>;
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
