/*
 * Describes the NG word check: a POST carrying the text to check, with the reply kept in
 * ngword_response; requestData and responseData expose both to the service base.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// NGワードチェック
	public class SystemNGWordService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public string text;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<SystemNGWord> ngword_response;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/system/ng_word";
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
				return response.ngword_response;
			}
			set
			{
				// The as cast stores null when the value is not a ResponseCommon<SystemNGWord>.
				response.ngword_response = value as ResponseCommon<SystemNGWord>;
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
