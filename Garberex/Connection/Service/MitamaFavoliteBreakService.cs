/*
 * Sends a POST to "/api/mitama/favorite/break" for one user_mitama_id. The ResponseCommon<int>
 * result is kept in response.favoriteBreak, the same shape MitamaFavoliteSetService uses.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaFavoliteBreakService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/favorite/break";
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
				return this.response.favoriteBreak;
			}
			// The as cast succeeds only for a ResponseCommon<int>; any other value leaves
			// favoriteBreak null.
			set
			{
				this.response.favoriteBreak = (value as ResponseCommon<int>);
			}
		}

		/// <summary>
		/// Forwards straight to the base handler with no extra work.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaFavoliteBreakService.Request request = new MitamaFavoliteBreakService.Request();

		public MitamaFavoliteBreakService.Response response = new MitamaFavoliteBreakService.Response();

		public class Request
		{
			public int user_mitama_id;
		}

		public class Response
		{
			public ResponseCommon<int> favoriteBreak;
		}
	}
}
