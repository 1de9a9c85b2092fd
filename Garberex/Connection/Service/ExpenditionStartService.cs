/*
 * Describes the POST call that starts an expendition. The caller fills both request.expendition_id
 * and request.user_mitama_id before sending, and the reply comes back through responseData as
 * ResponseCommon<ExpenditionStart>.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionStartService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// Both ids are ints and stay 0 if not assigned.
			/// </summary>
			public int expendition_id;
			public int user_mitama_id;
		}

		public class Response{
			public ResponseCommon<ExpenditionStart> expenditionStart;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/start";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionStart;
			}
			set {
				// With as, a value of any other type is stored as null.
				response.expenditionStart = value as ResponseCommon<ExpenditionStart>;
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
