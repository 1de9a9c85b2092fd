/*
 * Describes the POST call on the expendition cancel path. Before sending, the caller puts the
 * target id in request.expendition_status_id, and the reply lands in response.expenditionCancel
 * through responseData.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionCancelService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// Defaults to 0 when left unset.
			/// </summary>
			public int expendition_status_id;
		}

		public class Response{
			public ResponseCommon<ExpenditionCancel> expenditionCancel;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/cancel";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionCancel;
			}
			set {
				// The as cast stores null for anything that is not a
				// ResponseCommon<ExpenditionCancel>.
				response.expenditionCancel = value as ResponseCommon<ExpenditionCancel>;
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
