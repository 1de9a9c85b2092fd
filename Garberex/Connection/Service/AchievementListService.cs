/*
 * Describes the achievement list call that ServerConnectionManager sends: a GET to
 * /api/achievement/list. Request has no fields, so no query is added, and authType is not
 * overridden.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class AchievementListService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public AchievementListService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/achievement/list";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		/// <summary>
		/// CoRequest stores the parsed reply here. The as cast leaves achievementList null unless
		/// Request was called with T set to AchievementList.
		/// </summary>
		public override object responseData {
			get{ return this.response.achievementList; }
			set{ 
				this.response.achievementList = value as ResponseCommon<AchievementList>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/achievement/list
	/// </summary>
	public class Request{
		public Request() { }
	}


	public class Response{
		public ResponseCommon<AchievementList> achievementList;
	}
	}
}
