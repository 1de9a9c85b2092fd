using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	/// <summary>
	/// GET /api/book/detail.
	/// </summary>
	public class BookDetailService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public BookDetailService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/book/detail";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		public override object responseData {
			get{ return this.response.temp; }
			set{ 
				this.response.temp = value as ResponseCommon<MitamaBook>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		//-------- Service Method

	public class Request{
		/// <summary>
		/// Public fields are found by the public field lookup in the manager, so book_id is
		/// added to the query.
		/// </summary>
		public int book_id;
		public Request() { }
	}


	public class Response{
		public ResponseCommon<MitamaBook> temp;
	}
	}
}
