/*
 * Stage unlock call: the stage id and the by field are posted, and the reply is held in
 * response.questUnlock.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// ステージ解放
	public class QuestUnlockService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public int stage_id;
			public int by;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<QuestUnlock> questUnlock;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/quest/unlock";
			}
		}
		public override object requestData
		{
			get
			{
				return request;
			}
		}

		public override object responseData
		{
			get
			{
				// Returns null until the setter is given a ResponseCommon of QuestUnlock; a value
				// of any other type set there also leaves null.
				return response.questUnlock;
			}
			set
			{
				response.questUnlock = value as ResponseCommon<QuestUnlock>;
			}
		}

		public override ServiceType type
		{
			get
			{
				return ServiceType.POST;
			}
		}
	}
}
