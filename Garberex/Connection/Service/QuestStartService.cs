/*
 * Describes the quest start call. Callers fill the nested request, then the sending code reads
 * url, type and requestData, and stores the reply through responseData.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// クエスト開始通知
	public class QuestStartService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			/// <summary>
			/// The nested object holding the four location ids starts null, so it must be assigned
			/// before its fields can be set.
			/// </summary>
			public From from;
			public class From
			{
				public int world_id;
				public int area_id;
				public int district_id;
				public int symbol_id;
			}
			public int quest_id;
			public int party_num;
			public int helper_id;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<QuestStart> questStart;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/quest/start";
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
				return response.questStart;
			}
			set
			{
				response.questStart = value as ResponseCommon<QuestStart>;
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
