/*
 * Fetches "/api/poser/top" by GET with no parameters, and stores the ResponseCommon<PoserTop>
 * result in response.poserTop.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class PoserTopService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/poser/top";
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
				return this.response.poserTop;
			}
			// With the as cast, a value of another type clears poserTop to null instead of
			// throwing.
			set
			{
				this.response.poserTop = (value as ResponseCommon<PoserTop>);
			}
		}

		/// <summary>
		/// Only forwards to the base handler.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public PoserTopService.Request request = new PoserTopService.Request();

		public PoserTopService.Response response = new PoserTopService.Response();

		/// <summary>
		/// No fields, so callers have nothing to fill.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<PoserTop> poserTop;
		}
	}
}
