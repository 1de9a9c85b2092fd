/*
 * Fetches "/api/party/characters" by GET with no parameters. The ResponseCommon<PartyCharacters>
 * result is stored in response.partyCharacters and read back through responseData.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class PartyCharactersService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/party/characters";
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
				return this.response.partyCharacters;
			}
			// The as cast stores null for a value of any other type, so partyCharacters can be
			// null after a mismatched assignment.
			set
			{
				this.response.partyCharacters = (value as ResponseCommon<PartyCharacters>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public PartyCharactersService.Request request = new PartyCharactersService.Request();

		public PartyCharactersService.Response response = new PartyCharactersService.Response();

		/// <summary>
		/// Empty; nothing needs setting before the call.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<PartyCharacters> partyCharacters;
		}
	}
}
