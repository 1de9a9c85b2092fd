/*
 * Wraps the POST debug call on the transfer-email confirmation path. No request fields are sent,
 * and the reply is read as ResponseCommon<DebugEmail>, whose nested DebugEmail type carries a
 * single url string.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class DebugTransferEmailService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<DebugEmail> debugEmail;
		}
		
		public class DebugEmail{
			public string url;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/debug/user/transfer_email_confirmation_url";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.debugEmail;
			}
			set {
				// A reply of any other type is stored as null by the as cast, so debugEmail should
				// be checked before url is read.
				response.debugEmail = value as ResponseCommon<DebugEmail>;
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
