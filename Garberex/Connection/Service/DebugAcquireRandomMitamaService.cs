/*
 * Describes a POST whose path ends with num: num 3 gives /api/debug/user/acquire_random_mitama/3.
 * Because requestData returns the same Request, num is also sent in the JSON body.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class DebugAcquireRandomMitamaService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public DebugAcquireRandomMitamaService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				// Read when CoRequest builds the URL, so num must be set before Request is called.
				return "/api/debug/user/acquire_random_mitama/" + this.request.num;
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
				this.response.temp = value as ResponseCommon<DebugAddMitama>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}
        /// <summary>
        /// Reply payload holding the ids in user_mitama_ids. The call must use T of
        /// DebugAcquireRandomMitamaService.DebugAddMitama for the responseData cast to keep it.
        /// </summary>
        public class DebugAddMitama
        {
            public int[] user_mitama_ids;

            public DebugAddMitama() { }
        }

        //-------- Service Method

	/// <summary> 
	///             /api/debug/user/acquire_random_mitama/{num}
	/// </summary>
	public class Request{
		public int num = 0;
		public Request() { }
	}


	public class Response{
		public ResponseCommon<DebugAddMitama> temp;
	}
	}
}
