/*
 * Describes the transfer execution call: a POST sending the token, with the result held in
 * response as a ResponseCommon of TransferExec.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 引き継ぎ実行
	public class TransferExecService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public string token;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<TransferExec> transferExec;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/transfer/exec";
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
				return response.transferExec;
			}
			set
			{
				// A value of another type becomes null here through the as cast rather than
				// raising an exception.
				response.transferExec = value as ResponseCommon<TransferExec>;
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
