/*
 * Fetches "/api/quest/areas" by GET with no parameters, and stores the ResponseCommon<QuestAreas>
 * result in response.questAreas. QuestStageService fetches "/api/quest/stages" for one area_id.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestAreaService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/areas";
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
				return this.response.questAreas;
			}
			// The as cast stores null for a value of any other type.
			set
			{
				this.response.questAreas = (value as ResponseCommon<QuestAreas>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestAreaService.Request request = new QuestAreaService.Request();

		public QuestAreaService.Response response = new QuestAreaService.Response();

		/// <summary>
		/// Empty, unlike QuestStageService's Request, which carries area_id.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<QuestAreas> questAreas;
		}
	}
}
