/*
 * Sends a POST to "/api/quest/end" carrying result, a down array, an array of QuestAction records
 * and a hash string, and stores the reply as ResponseCommon<QuestEnd> in response.questEnd.
 * QuestGachaEndService subclasses this type and reuses these members with only a different url.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestEndService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/end";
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
				return this.response.questEnd;
			}
			set
			{
				this.response.questEnd = (value as ResponseCommon<QuestEnd>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestEndService.Request request = new QuestEndService.Request();

		public QuestEndService.Response response = new QuestEndService.Response();

		/// <summary>
		/// Each entry holds ints plus one string param; unset ints are 0 and param is null.
		/// </summary>
		public class QuestAction
		{
			public int time;

			public int type;

			public string param;

			public int damage;

			public int combo;

			public int answer_result;

			public int answer_time;
		}

		public class Request
		{
			public int result;

			/// <summary>
			/// Null until the caller assigns an array.
			/// </summary>
			public int[] down;

			public QuestEndService.QuestAction[] actions;

			public string hash;
		}

		public class Response
		{
			public ResponseCommon<QuestEnd> questEnd;
		}
	}
}
