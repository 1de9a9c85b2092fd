/*
 * Describes a POST to /api/achievement/set whose JSON body carries the chosen achievement_id. The
 * reply is kept as ResponseCommon<AchievementSet>.
 */
using Garberex.Const;
using Garberex.Connection.Model.Common;
using Garberex.Connection.Model;

namespace Garberex.Connection.Service {
	public class AchievementSetService : ServiceBase {

		public Request request = new Request ();
		public Response response = new Response ();

		public AchievementSetService() { }

		public override void OnServiceCallBack(ServiceCallBackEvent e) {
			base.OnServiceCallBack (e);
		}

		public override string url {
			get {
				return "/api/achievement/set";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}
		public override object responseData {
			get{ return this.response.achievementSet; }
			set{ 
				this.response.achievementSet = value as ResponseCommon<AchievementSet>; 
			}
		}
		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}

		//-------- Service Method

	/// <summary> 
	///             /api/achievement/set
	/// </summary>
	public class Request{
		/// <summary>
		/// Sent even when left at 0, because the body serializer drops only nulls; for example, id
		/// 12 gives {"achievement_id":12}.
		/// </summary>
		public int achievement_id = 0;
		public Request() { }
	}


	public class Response{
		public ResponseCommon<AchievementSet> achievementSet;
	}
	}
}
