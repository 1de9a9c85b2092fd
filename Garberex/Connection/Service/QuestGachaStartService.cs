/*
 * Sends a POST to "/api/quest/gacha/start" with quest_id, route_id, party_num and helper_id, and
 * keeps the ResponseCommon<QuestStart> result in response.questStart. QuestResumeService stores
 * the same QuestStart type.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestGachaStartService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/gacha/start";
			}
		}

		public override object requestData
		{
			get
			{
				return this.request;
			}
		}

		public override ServiceType type
		{
			get
			{
				return ServiceType.POST;
			}
		}

		public override object responseData
		{
			get
			{
				return this.response.questStart;
			}
			// The as cast leaves questStart null for any value that is not a
			// ResponseCommon<QuestStart>.
			set
			{
				this.response.questStart = (value as ResponseCommon<QuestStart>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestGachaStartService.Request request = new QuestGachaStartService.Request();

		public QuestGachaStartService.Response response = new QuestGachaStartService.Response();

		/// <summary>
		/// All four ints default to 0 when left unset.
		/// </summary>
		public class Request
		{
			public int quest_id;

			public int route_id;

			public int party_num;

			public int helper_id;
		}

		public class Response
		{
			public ResponseCommon<QuestStart> questStart;
		}
	}
}
