/*
 * Describes the POST call that completes an expendition entry immediately. The caller sets
 * expendition_status_id first, and the reply, a ResponseCommon<ExpenditionCompleteImmediately>, is
 * read and written through responseData on response.expenditionCompleteImmediately.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionCompleteImmediatelyService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// Remains 0 unless set, as int fields default to zero.
			/// </summary>
			public int expendition_status_id;
		}

		public class Response{
			public ResponseCommon<ExpenditionCompleteImmediately> expenditionCompleteImmediately;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/complete_immediately";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionCompleteImmediately;
			}
			set {
				// The as cast yields null for a value of any other type, so callers should check
				// the field before use.
				response.expenditionCompleteImmediately = value as ResponseCommon<ExpenditionCompleteImmediately>;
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
