/*
 * Describes the GET call for the friend list, with an empty request. The reply is kept as
 * ResponseCommon<FriendList> in response.temp, which responseData both reads and writes.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class FriendListService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<FriendList> temp;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/friend/list";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.temp;
			}
			set {
				// Any value of another type is stored as null by the as cast.
				response.temp = value as ResponseCommon<FriendList>;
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
