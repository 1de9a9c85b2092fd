/*
 * Fetches "/api/mitama/box/increase_max_info" by GET with no parameters, and holds the result as
 * ResponseCommon<MitamaIncreaseMaxInfo> in response.increaseMaxInfo. MitamaIncreaseMaxService
 * calls the related "/api/mitama/box/increase_max" path, also as a GET with an empty request.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaIncreaseMaxInfoService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/box/increase_max_info";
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
				return this.response.increaseMaxInfo;
			}
			// The as cast stores null for a value of any other type instead of throwing.
			set
			{
				this.response.increaseMaxInfo = (value as ResponseCommon<MitamaIncreaseMaxInfo>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaIncreaseMaxInfoService.Request request = new MitamaIncreaseMaxInfoService.Request();

		public MitamaIncreaseMaxInfoService.Response response = new MitamaIncreaseMaxInfoService.Response();

		/// <summary>
		/// Empty, so there is nothing to fill before the call.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<MitamaIncreaseMaxInfo> increaseMaxInfo;
		}
	}
}
