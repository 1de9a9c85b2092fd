/*
 * Describes a GET to /api/book/union with no query; the reply is held in book_unions as
 * ResponseCommon<BookUnionList>.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class BookUnionService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public BookUnionService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/book/union";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// Assigned right before the callback runs. A call made with any T other than BookUnionList
		/// stores null here.
		/// </summary>
		public override object responseData {
			get{ return this.response.book_unions; }
			set{ 
				this.response.book_unions = value as ResponseCommon<BookUnionList>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/book/union
	/// </summary>
	public class Request{
		public Request() { }
	}


	public class Response{
		public ResponseCommon<BookUnionList> book_unions;
	}
	}
}
