/*
 * Describes one POST call to the debug mail-send path for ServiceBase. The caller fills request
 * with an item id, a count and a message before sending, and the reply comes back through
 * responseData into response.debugMailSendModel, typed as ResponseCommon of this service class
 * itself.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class DebugMailSendService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			public int item_id;
			public int num;
			public string message;
		}

		public class Response{
			public ResponseCommon<DebugMailSendService> debugMailSendModel;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/debug/mail/send";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.debugMailSendModel;
			}
			set {
                // The as cast stores null for any value that is not a
                // ResponseCommon<DebugMailSendService>, so a mismatched reply reads back as null
                // instead of throwing.
                response.debugMailSendModel = value as ResponseCommon<DebugMailSendService>;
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
