/*
 * Supplies ServiceBase with the path, the POST type and an empty request for the debug call that
 * clears all quests. Because Request has no fields, only the call itself carries meaning, and the
 * reply is kept in response.debugQuestAllClear.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class DebugQuestAllClearService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<DebugQuestAllClear> debugQuestAllClear;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/debug/quest/clear_all";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.debugQuestAllClear;
			}
			set {
				// Any value that is not a ResponseCommon<DebugQuestAllClear> is stored as null by
				// the as cast.
				response.debugQuestAllClear = value as ResponseCommon<DebugQuestAllClear>;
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
