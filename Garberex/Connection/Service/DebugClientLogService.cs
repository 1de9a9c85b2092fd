/*
 * Describes a POST to /api/system/client_log that carries a tag and a text body.
 * ServerConnectionManager sends one with the raw reply text when it cannot parse a response.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class DebugClientLogService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public DebugClientLogService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/system/client_log";
			}
		}

		/// <summary>
		/// A null tag or body is left out of the JSON body rather than sent as null.
		/// </summary>
		public override object requestData {
			get {
				return this.request;
			}
		}
		public override object responseData {
			get{ return this.response.debugClientLog; }
			set{ 
				this.response.debugClientLog = value as ResponseCommon<DebugClientLog>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/system/client_log
	/// </summary>
	public class Request{
		/// <summary> 
		/// log tag
		/// </summary>
		public string tag;
		
		/// <summary> 
		/// log body
		/// </summary>
		public string body;
		public Request() { }
	}


	public class Response{
		public ResponseCommon<DebugClientLog> debugClientLog;
	}

	/// <summary>
	/// Has no fields, so any data in the reply's payload is ignored when parsed; only the common
	/// response wrapper is kept.
	/// </summary>
	public class DebugClientLog {
		public DebugClientLog() { }
	}
	}
}
