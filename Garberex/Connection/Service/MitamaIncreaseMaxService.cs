/*
 * Calls "/api/mitama/box/increase_max" as a GET with an empty request, and stores the
 * ResponseCommon<MitamaIncreaseMax> result in response.increaseMax.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaIncreaseMaxService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/box/increase_max";
			}
		}

		public override object requestData
		{
			get
			{
				return this.request;
			}
		}

		/// <summary>
		/// Selects GET; with Request empty, the call carries no parameters.
		/// </summary>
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
				return this.response.increaseMax;
			}
			// Non-matching values become null through the as cast, clearing increaseMax instead of
			// throwing.
			set
			{
				this.response.increaseMax = (value as ResponseCommon<MitamaIncreaseMax>);
			}
		}

		/// <summary>
		/// Only forwards to the base handler.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaIncreaseMaxService.Request request = new MitamaIncreaseMaxService.Request();

		public MitamaIncreaseMaxService.Response response = new MitamaIncreaseMaxService.Response();

		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<MitamaIncreaseMax> increaseMax;
		}
	}
}
