/*
 * Sends a POST to "/api/quest/continue" with an empty request, and stores the
 * ResponseCommon<QuestContinue> result in response.questContinue.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestContinueService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/continue";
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
				return this.response.questContinue;
			}
			// A value of another type makes the as cast yield null, clearing questContinue rather
			// than throwing.
			set
			{
				this.response.questContinue = (value as ResponseCommon<QuestContinue>);
			}
		}

		/// <summary>
		/// Forwards to the base handler with no extra work.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestContinueService.Request request = new QuestContinueService.Request();

		public QuestContinueService.Response response = new QuestContinueService.Response();

		/// <summary>
		/// No fields to fill.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<QuestContinue> questContinue;
		}
	}
}
