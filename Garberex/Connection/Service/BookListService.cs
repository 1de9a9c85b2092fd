/*
 * Describes a GET to /api/book/list with no query parameters; the reply is stored in the temp
 * field.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class BookListService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public BookListService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/book/list";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// Set by CoRequest just before OnServiceCallBack. A T other than BookList makes the as
		/// cast store null.
		/// </summary>
		public override object responseData {
			get{ return this.response.temp; }
			set{ 
				this.response.temp = value as ResponseCommon<BookList>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/book/list
	/// </summary>
	public class Request{
		public Request() { }
	}


	public class Response{
		public ResponseCommon<BookList> temp;
	}
	}
}
