/*
 * Describes the POST call on the startup logout path, with an empty request. Like LoginService, it
 * overrides authType with AuthType.LOGIN, and the reply is kept as ResponseCommon<Logout> in
 * response.logout.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class LogoutService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<Logout> logout;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/startup/logout";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.logout;
			}
			set {
				// The as cast stores null when the value is not a ResponseCommon<Logout>.
				response.logout = value as ResponseCommon<Logout>;
			}
		}

		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}

		public override AuthType authType {
			get {
				return AuthType.LOGIN;
			}
		}
		#endregion
	}
}
