/*
 * Fetches "/api/quest/helpers" by GET with no parameters, and keeps the
 * ResponseCommon<QuestHelpers> result in response.questHelpers.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestHelperService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/helpers";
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
				return this.response.questHelpers;
			}
			// Through the as cast, a value of another type clears questHelpers to null instead of
			// throwing.
			set
			{
				this.response.questHelpers = (value as ResponseCommon<QuestHelpers>);
			}
		}

		/// <summary>
		/// Only forwards to the base handler.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestHelperService.Request request = new QuestHelperService.Request();

		public QuestHelperService.Response response = new QuestHelperService.Response();

		/// <summary>
		/// Empty; nothing to fill before the call.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<QuestHelpers> questHelpers;
		}
	}
}
