/*
 * Describes a POST to /api/debug/user/acquire_item that sends item_id and num as JSON; the reply
 * payload is read as an int.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class DebugAcquireItemService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public DebugAcquireItemService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/debug/user/acquire_item";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// Filled only when the call used T of int; otherwise the as cast leaves temp null.
		/// </summary>
		public override object responseData {
			get{ return this.response.temp; }
			set{ 
				this.response.temp = value as ResponseCommon<int>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/debug/user/acquire_item
	/// </summary>
	public class Request{
		/// <summary>
		/// Both fields are sent even at 0; for example, item 7 with num 3 gives
		/// {"item_id":7,"num":3}.
		/// </summary>
		public int item_id = 0;
		public int num = 0;
		public Request() { }
	}


	public class Response{
		public ResponseCommon<int> temp;
	}
	}
}
