/*
 * Describes the transfer check call: a POST sending the token, with the result held in response as
 * a ResponseCommon of TransferCheck.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 引き継ぎ確認
	public class TransferCheckService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public string token;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<TransferCheck> transferCheck;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/transfer/check";
			}
		}
		public override object requestData
		{
			get
			{
				return request;
			}
		}

		public override object responseData
		{
			get
			{
				return response.transferCheck;
			}
			set
			{
				// A value of another type becomes null here through the as cast rather than
				// raising an exception.
				response.transferCheck = value as ResponseCommon<TransferCheck>;
			}
		}

		public override ServiceType type
		{
			get
			{
				return ServiceType.POST;
			}
		}
	}
}
