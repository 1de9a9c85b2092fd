/*
 * Sends a POST to "/api/poser/start" with one poser_id, and stores the ResponseCommon<int> result
 * in response.poserStart.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class PoserStartService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/poser/start";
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
				return this.response.poserStart;
			}
			// The as cast succeeds only for a ResponseCommon<int>; other values leave poserStart
			// null.
			set
			{
				this.response.poserStart = (value as ResponseCommon<int>);
			}
		}

		/// <summary>
		/// Adds nothing to the base handler.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public PoserStartService.Request request = new PoserStartService.Request();

		public PoserStartService.Response response = new PoserStartService.Response();

		public class Request
		{
			/// <summary>
			/// Zero unless the caller sets it.
			/// </summary>
			public int poser_id;
		}

		public class Response
		{
			public ResponseCommon<int> poserStart;
		}
	}
}
