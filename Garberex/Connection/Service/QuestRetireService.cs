/*
 * Sends a POST to "/api/quest/retire" with empty Request and Response types; no result is kept.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;

namespace Garberex.Connection.Service
{
	public class QuestRetireService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/retire";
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
			// Returns null, and the setter discards its value, so response holds nothing after the
			// call.
			get
			{
				return null;
			}
			set
			{
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestRetireService.Request request = new QuestRetireService.Request();

		public QuestRetireService.Response response = new QuestRetireService.Response();

		public class Request
		{
		}

		/// <summary>
		/// Empty; nothing reads or writes it here.
		/// </summary>
		public class Response
		{
		}
	}
}
