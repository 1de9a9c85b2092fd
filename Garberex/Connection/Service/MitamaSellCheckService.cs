/*
 * Sends a POST to "/api/mitama/sell/check" with an array of user_mitama_ids, and stores its
 * ResponseCommon<MitamaSellCheck> result in response.temp. MitamaSellExecService uses the same
 * request shape at "/api/mitama/sell/exec".
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaSellCheckService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/sell/check";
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
				return this.response.temp;
			}
			// A value of any other type makes the as cast give null, so temp is cleared.
			set
			{
				this.response.temp = (value as ResponseCommon<MitamaSellCheck>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaSellCheckService.Request request = new MitamaSellCheckService.Request();

		public MitamaSellCheckService.Response response = new MitamaSellCheckService.Response();

		public class Request
		{
			/// <summary>
			/// Stays null until the caller assigns an array.
			/// </summary>
			public int[] user_mitama_ids;
		}

		public class Response
		{
			public ResponseCommon<MitamaSellCheck> temp;
		}
	}
}
