/*
 * Describes the GET call for one expendition's detail. The caller sets request.expendition_id, and
 * the reply is stored in response.expenditionDetail as ResponseCommon<ExpenditionDetail> through
 * responseData.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionDetailService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// Defaults to 0 if the caller does not assign it.
			/// </summary>
			public int expendition_id;
		}

		public class Response{
			public ResponseCommon<ExpenditionDetail> expenditionDetail;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/detail";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionDetail;
			}
			set {
				// A value of a different type becomes null through the as cast.
				response.expenditionDetail = value as ResponseCommon<ExpenditionDetail>;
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
