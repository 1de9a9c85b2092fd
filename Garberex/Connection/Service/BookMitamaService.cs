/*
 * Describes a GET to /api/book/mitama with no query; the reply is held in book_mitamas as
 * ResponseCommon<BookMitamaList>.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class BookMitamaService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public BookMitamaService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/book/mitama";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// CoRequest passes the parsed reply through this setter. The reply is kept only when the
		/// call was made with T of BookMitamaList; otherwise null is stored.
		/// </summary>
		public override object responseData {
			get{ return this.response.book_mitamas; }
			set{ 
				this.response.book_mitamas = value as ResponseCommon<BookMitamaList>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/book/mitama
	/// </summary>
	public class Request{
		public Request() { }
	}


	public class Response{
		public ResponseCommon<BookMitamaList> book_mitamas;
	}
	}
}
