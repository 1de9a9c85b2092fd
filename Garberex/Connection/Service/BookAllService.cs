/*
 * Describes a GET to /api/book/all. Request has no fields, so the URL is sent without a query
 * string.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class BookAllService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public BookAllService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/book/all";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// Filled by CoRequest. book_all stays null unless the call used T of BookAll, because the
		/// as cast fails for any other payload type.
		/// </summary>
		public override object responseData {
			get{ return this.response.book_all; }
			set{ 
				this.response.book_all = value as ResponseCommon<BookAll>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/book/all
	/// </summary>
	public class Request{
		public Request() { }
	}


	public class Response{
		public ResponseCommon<BookAll> book_all;
	}
	}
}
