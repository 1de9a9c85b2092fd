/*
 * Fetches "/api/quest/stages" by GET for one area_id, and stores the ResponseCommon<QuestStages>
 * result in response.questStages.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestStageService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/stages";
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
				return ServiceType.GET;
			}
		}

		public override object responseData
		{
			get
			{
				return this.response.questStages;
			}
			// The as cast stores null for any value that is not a ResponseCommon<QuestStages>.
			set
			{
				this.response.questStages = (value as ResponseCommon<QuestStages>);
			}
		}

		/// <summary>
		/// Forwards to the base handler unchanged.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestStageService.Request request = new QuestStageService.Request();

		public QuestStageService.Response response = new QuestStageService.Response();

		public class Request
		{
			/// <summary>
			/// Defaults to 0 when left unset.
			/// </summary>
			public int area_id;
		}

		public class Response
		{
			public ResponseCommon<QuestStages> questStages;
		}
	}
}
