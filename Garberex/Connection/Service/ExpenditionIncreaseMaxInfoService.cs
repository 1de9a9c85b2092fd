/*
 * Describes a POST on the increase_max_info path with an empty request. The class only supplies
 * the path, type and request and response objects to ServiceBase, and the reply is kept as
 * ResponseCommon<ExpenditionIncreaseMaxInfo>.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionIncreaseMaxInfoService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<ExpenditionIncreaseMaxInfo> expenditionIncreaseMaxInfo;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/increase_max_info";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionIncreaseMaxInfo;
			}
			set {
				// The as cast leaves the field null when the value is of any other type.
				response.expenditionIncreaseMaxInfo = value as ResponseCommon<ExpenditionIncreaseMaxInfo>;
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
