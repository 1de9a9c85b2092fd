/*
 * Describes a POST to /api/debug/user/acquire_coin whose JSON body carries num; the reply payload
 * is a plain int.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class DebugAcquireCoinService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public DebugAcquireCoinService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/debug/user/acquire_coin";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// Request must be called with T of int for temp to be filled; any other T makes the as
		/// cast store null.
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
	///             /api/debug/user/acquire_coin
	/// </summary>
	public class Request{
		/// <summary>
		/// Always serialized, even at 0; for example, num 500 gives the body {"num":500}.
		/// </summary>
		public int num = 0;
		public Request() { }
	}


	public class Response{
		public ResponseCommon<int> temp;
	}
	}
}
