/*
 * Describes the GET call on the mail receive_all path. Request has no fields, so every mail is
 * covered by the path alone, and the reply is held in response.mailReceiveAll as
 * ResponseCommon<MailReceiveAll>.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class MailReceiveAllService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<MailReceiveAll> mailReceiveAll;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/mail/receive_all";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.mailReceiveAll;
			}
			set {
                // The as cast turns a value of any other type into null.
                response.mailReceiveAll = value as ResponseCommon<MailReceiveAll>;
			}
		}

		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		#endregion
	}
}
