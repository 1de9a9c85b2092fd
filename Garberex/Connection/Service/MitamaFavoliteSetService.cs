/*
 * Sends a POST to "/api/mitama/favorite/set" carrying one user_mitama_id. The ResponseCommon<int>
 * result lands in response.favoriteSet, mirroring MitamaFavoliteBreakService except for the url.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaFavoliteSetService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/favorite/set";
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
				return this.response.favoriteSet;
			}
			// A value that is not a ResponseCommon<int> makes the as cast yield null, so
			// favoriteSet is cleared rather than an exception thrown.
			set
			{
				this.response.favoriteSet = (value as ResponseCommon<int>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaFavoliteSetService.Request request = new MitamaFavoliteSetService.Request();

		public MitamaFavoliteSetService.Response response = new MitamaFavoliteSetService.Response();

		public class Request
		{
			/// <summary>
			/// Defaults to 0 when the caller does not set it.
			/// </summary>
			public int user_mitama_id;
		}

		public class Response
		{
			public ResponseCommon<int> favoriteSet;
		}
	}
}
