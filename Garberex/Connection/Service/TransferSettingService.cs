/*
 * Describes the transfer setting call: a POST carrying the email string, with the reply kept in
 * response as a ResponseCommon of TransferSetting.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 引き継ぎ設定
	public class TransferSettingService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public string email;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<TransferSetting> transferSetting;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/transfer/setting";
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
				return response.transferSetting;
			}
			set
			{
				// The as cast stores null when the value is not a ResponseCommon<TransferSetting>,
				// rather than throwing.
				response.transferSetting = value as ResponseCommon<TransferSetting>;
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
