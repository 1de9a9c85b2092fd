/*
 * Describes a POST to /api/debug/user/acquire_magatama with num in the JSON body; the reply
 * payload is an int.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class DebugAcquireMagatamaService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public DebugAcquireMagatamaService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/debug/user/acquire_magatama";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// Stores the parsed reply only when Request was called with T of int; otherwise the as
		/// cast yields null.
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
	///             /api/debug/user/acquire_magatama
	/// </summary>
	public class Request{
		/// <summary>
		/// Sent as {"num":N}; the default 0 is included because only null values are dropped.
		/// </summary>
		public int num = 0;
		public Request() { }
	}


	public class Response{
		public ResponseCommon<int> temp;
	}
	}
}
