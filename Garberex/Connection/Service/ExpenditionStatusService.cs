/*
 * Describes the GET call for the current expendition status, with an empty request. The using
 * alias pins ExpenditionStatus to the Garberex.Connection.Model type, even if another imported
 * namespace has a type of that name, and the reply is kept in response.expenditionStatus.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using ExpenditionStatus = Garberex.Connection.Model.ExpenditionStatus;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionStatusService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<ExpenditionStatus> expenditionStatus;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/status";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionStatus;
			}
			set {
				// A value of another type becomes null through the as cast.
				response.expenditionStatus = value as ResponseCommon<ExpenditionStatus>;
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
