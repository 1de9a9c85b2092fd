/*
 * Describes a POST to the "/api/expendition/complete" path. The only input is
 * expendition_status_id on request, and the reply is typed as ResponseCommon<ExpenditionComplate>
 * and held in response.expenditionComplate.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionComplateService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// An int field, so it is sent as 0 if never assigned.
			/// </summary>
			public int expendition_status_id;
		}

		public class Response{
			public ResponseCommon<ExpenditionComplate> expenditionComplate;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/complete";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionComplate;
			}
			set {
				// With as, a value of a different type leaves the field null.
				response.expenditionComplate = value as ResponseCommon<ExpenditionComplate>;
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
