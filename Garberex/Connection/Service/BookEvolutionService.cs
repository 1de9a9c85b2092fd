/*
 * Describes a GET to /api/book/evolution with an empty query, and keeps the reply in book_evols as
 * ResponseCommon<BookEvolutionList>.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class BookEvolutionService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public BookEvolutionService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/book/evolution";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// The setter receives the parsed reply before the callback fires, so callbacks can read
		/// book_evols from the service. A different T leaves it null.
		/// </summary>
		public override object responseData {
			get{ return this.response.book_evols; }
			set{ 
				this.response.book_evols = value as ResponseCommon<BookEvolutionList>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/book/evolution
	/// </summary>
	public class Request{
		public Request() { }
	}


	public class Response{
		public ResponseCommon<BookEvolutionList> book_evols;
	}
	}
}
