/*
 * Describes the GET call that searches for a friend by the code string on request. The reply is
 * kept as ResponseCommon<FriendSearch> in response.temp through responseData.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class FriendSearchService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// A string field, so it stays null unless the caller assigns it.
			/// </summary>
			public string code;
		}

		public class Response{
			public ResponseCommon<FriendSearch> temp;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/friend/search";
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
				// Values of any other type are stored as null by the as cast.
				response.temp = value as ResponseCommon<FriendSearch>;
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
