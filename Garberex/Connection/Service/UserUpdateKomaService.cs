/*
 * Describes the koma style update: a POST with koma_style as an integer, and the reply kept in
 * response.response as a ResponseCommon of UserUpdateKoma.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// 駒スタイル更新
	public class UserUpdateKomaService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			public int koma_style;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<UserUpdateKoma> response;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/user/update_koma";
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
				return response.response;
			}
			set
			{
				// A value of any other type is stored as null by the as cast.
				response.response = value as ResponseCommon<UserUpdateKoma>;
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
