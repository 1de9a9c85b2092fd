/*
 * Fetches "/api/mitama/box/list" by GET with no parameters. The ResponseCommon<MitamaList> result
 * is kept in response.mitamaList, which the responseData getter reads back.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaListService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/box/list";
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
				return this.response.mitamaList;
			}
			// Through the as cast, a value of another type leaves mitamaList null rather than
			// raising an exception.
			set
			{
				this.response.mitamaList = (value as ResponseCommon<MitamaList>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaListService.Request request = new MitamaListService.Request();

		public MitamaListService.Response response = new MitamaListService.Response();

		/// <summary>
		/// Has no fields; requestData still returns this instance.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<MitamaList> mitamaList;
		}
	}
}
