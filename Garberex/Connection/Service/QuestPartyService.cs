/*
 * Fetches "/api/quest/parties" by GET with no parameters, and stores the
 * ResponseCommon<QuestParty> result in response.questParty. QuestParty is a different result type
 * from the PartyList that PartyListService uses.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestPartyService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/parties";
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
				return this.response.questParty;
			}
			// A value of any other type makes the as cast store null.
			set
			{
				this.response.questParty = (value as ResponseCommon<QuestParty>);
			}
		}

		/// <summary>
		/// Forwards to the base handler unchanged.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestPartyService.Request request = new QuestPartyService.Request();

		public QuestPartyService.Response response = new QuestPartyService.Response();

		/// <summary>
		/// No fields.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<QuestParty> questParty;
		}
	}
}
