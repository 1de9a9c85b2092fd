/*
 * Sends a POST to "/api/party/update" whose request nests three levels: Request holds an array of
 * PartyMember, and each PartyMember holds an array of Members. The result is a
 * ResponseCommon<PartyList>, the same type PartyListService fetches, stored here in
 * response.partyList.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class PartyUpdateService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/party/update";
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
				return this.response.partyList;
			}
			set
			{
				this.response.partyList = (value as ResponseCommon<PartyList>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public PartyUpdateService.Request request = new PartyUpdateService.Request();

		public PartyUpdateService.Response response = new PartyUpdateService.Response();

		/// <summary>
		/// Pairs a pos value with a user_mitama_id inside one PartyMember.
		/// </summary>
		public class Members
		{
			public int pos;

			public int user_mitama_id;
		}

		public class PartyMember
		{
			public int num;

			public int user_character_id;

			public PartyUpdateService.Members[] members;
		}

		public class Request
		{
			public PartyUpdateService.PartyMember[] parties;

			/// <summary>
			/// An int set alongside parties; unset, it is 0.
			/// </summary>
			public int main;
		}

		public class Response
		{
			public ResponseCommon<PartyList> partyList;
		}
	}
}
