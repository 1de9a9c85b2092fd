/*
 * Describes the GET call that fetches expendition destinations. Request is empty, so nothing but
 * the path and GET type define the call, and the reply is kept as
 * ResponseCommon<ExpenditionDestination>.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionDestinationService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<ExpenditionDestination> expenditionDestination;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/destinations";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionDestination;
			}
			set {
				// Anything that is not a ResponseCommon<ExpenditionDestination> is stored as null
				// by the as cast.
				response.expenditionDestination = value as ResponseCommon<ExpenditionDestination>;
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
