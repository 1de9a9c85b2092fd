/*
 * Fetches "/api/party/list" by GET with no parameters and stores a ResponseCommon<PartyList>.
 * PartyUpdateService returns the same type from its POST.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class PartyListService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/party/list";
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
				return this.response.partyList;
			}
			// Any value that is not a ResponseCommon<PartyList> becomes null through the as cast
			// instead of throwing.
			set
			{
				this.response.partyList = (value as ResponseCommon<PartyList>);
			}
		}

		/// <summary>
		/// Forwards to the base handler unchanged.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public PartyListService.Request request = new PartyListService.Request();

		public PartyListService.Response response = new PartyListService.Response();

		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<PartyList> partyList;
		}
	}
}
