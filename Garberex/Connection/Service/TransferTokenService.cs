/*
 * Describes the transfer token call: a POST carrying the email string, with the reply kept in
 * response as a ResponseCommon of TransferToken.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 引き継ぎコード発行
	public class TransferTokenService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public string email;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<TransferToken> transferToken;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/transfer/token";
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
				return response.transferToken;
			}
			set
			{
				// The as cast stores null when the value is not a ResponseCommon<TransferToken>,
				// rather than throwing.
				response.transferToken = value as ResponseCommon<TransferToken>;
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
