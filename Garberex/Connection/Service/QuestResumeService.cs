/*
 * Sends a POST to "/api/quest/resume" with a hash string and a round number. The reply is stored
 * in response.questResume as ResponseCommon<QuestStart>, the type QuestGachaStartService also
 * uses.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestResumeService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/resume";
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
				return this.response.questResume;
			}
			// The as cast leaves questResume null when the value is not a
			// ResponseCommon<QuestStart>.
			set
			{
				this.response.questResume = (value as ResponseCommon<QuestStart>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestResumeService.Request request = new QuestResumeService.Request();

		public QuestResumeService.Response response = new QuestResumeService.Response();

		public class Request
		{
			/// <summary>
			/// Null, with round at 0, until the caller sets them.
			/// </summary>
			public string hash;

			public int round;
		}

		public class Response
		{
			public ResponseCommon<QuestStart> questResume;
		}
	}
}
