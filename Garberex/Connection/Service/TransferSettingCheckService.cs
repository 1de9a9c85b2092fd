/*
 * Describes the transfer setting check: a GET with no request fields, whose TransferSettingCheck
 * reply is stored in a field named transferCheck.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 引き継ぎ設定確認
	public class TransferSettingCheckService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<TransferSettingCheck> transferCheck;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/transfer/setting_check";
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
				// The as cast stores null for a value that is not a
				// ResponseCommon<TransferSettingCheck>.
				response.transferCheck = value as ResponseCommon<TransferSettingCheck>;
			}
		}

		public override ServiceType type
		{
			get
			{
				return ServiceType.GET;
			}
		}
	}
}
