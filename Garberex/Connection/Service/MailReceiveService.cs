/*
 * Describes the POST call that receives one mail, chosen by request.mail_id. The reply comes back
 * through responseData and is kept as ResponseCommon<MailReceive> in response.mailReceive.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class MailReceiveService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// An int field, so it is sent as 0 if the caller never sets it.
			/// </summary>
			public int mail_id;
		}

		public class Response{
            public ResponseCommon<MailReceive> mailReceive;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/mail/receive";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.mailReceive;
			}
			set {
                // A value of another type is stored as null, because the setter uses as.
                response.mailReceive = value as ResponseCommon<MailReceive>;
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
