/*
 * Describes the POST call on the friend response path. The caller fills both request.friend_id and
 * the int request.response before sending, and the reply is a ResponseCommon<int> held in
 * response.temp.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class FriendResponseService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			public int friend_id;
			/// <summary>
			/// This field sits on Request and is not related to the outer response field or
			/// Response class; like friend_id, it defaults to 0.
			/// </summary>
			public int response;
		}

		public class Response{
			public ResponseCommon<int> temp;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/friend/response";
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
				// The as cast turns other types into null.
				response.temp = value as ResponseCommon<int>;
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
