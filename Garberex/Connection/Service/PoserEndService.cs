/*
 * Sends a POST to "/api/poser/end" with a single int result, and stores the
 * ResponseCommon<PoserEnd> reply in response.poserEnd.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class PoserEndService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/poser/end";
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
				return this.response.poserEnd;
			}
			// The as cast leaves poserEnd null for any value of another type.
			set
			{
				this.response.poserEnd = (value as ResponseCommon<PoserEnd>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public PoserEndService.Request request = new PoserEndService.Request();

		public PoserEndService.Response response = new PoserEndService.Response();

		public class Request
		{
			/// <summary>
			/// Defaults to 0 if not assigned.
			/// </summary>
			public int result;
		}

		public class Response
		{
			public ResponseCommon<PoserEnd> poserEnd;
		}
	}
}
