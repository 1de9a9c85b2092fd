/*
 * Describes the POST call on the friend break path. The caller sets request.friend_id, and the
 * reply is typed only as ResponseCommon<int> and held in response.temp.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class FriendBreakService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// Sent as 0 if never set.
			/// </summary>
			public int friend_id;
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
				return "/api/friend/break";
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
				// The as cast stores null when the value is not a ResponseCommon<int>.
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
