/*
 * Wraps the GET call to "/api/mitama/box/detail". The caller fills request.user_mitama_id,
 * requestData hands out that same request object, and the result is stored in
 * response.mitamaDetail through the responseData setter.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaDetailService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/box/detail";
			}
		}

		public override object requestData
		{
			get
			{
				return this.request;
			}
		}

		public override object responseData
		{
			get
			{
				return this.response.mitamaDetail;
			}
			// The as cast stores null instead of throwing when the value is not a
			// ResponseCommon<MitamaDetail>.
			set
			{
				this.response.mitamaDetail = (value as ResponseCommon<MitamaDetail>);
			}
		}

		public override ServiceType type
		{
			get
			{
				return ServiceType.GET;
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaDetailService.Request request = new MitamaDetailService.Request();

		public MitamaDetailService.Response response = new MitamaDetailService.Response();

		public class Request
		{
			public int user_mitama_id;
		}

		public class Response
		{
			public ResponseCommon<MitamaDetail> mitamaDetail;
		}
	}
}
