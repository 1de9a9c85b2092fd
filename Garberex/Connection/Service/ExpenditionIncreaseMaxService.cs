/*
 * Describes the POST call on the expendition increase_max path. Request has no fields, and
 * responseData reads and writes response.expenditionIncreaseMax, a
 * ResponseCommon<ExpenditionIncreaseMax>.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionIncreaseMaxService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<ExpenditionIncreaseMax> expenditionIncreaseMax;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/increase_max";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionIncreaseMax;
			}
			set {
				// Any value that is not a ResponseCommon<ExpenditionIncreaseMax> is stored as
				// null, because the setter uses as.
				response.expenditionIncreaseMax = value as ResponseCommon<ExpenditionIncreaseMax>;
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
