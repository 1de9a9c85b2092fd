/*
 * Sends a POST to "/api/mitama/sell/exec" with user_mitama_ids, and keeps the
 * ResponseCommon<MitamaSellExec> result in response.sellExec. Its request matches
 * MitamaSellCheckService's field for field.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaSellExecService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/sell/exec";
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
				return this.response.sellExec;
			}
			// The as cast leaves sellExec null when handed any value that is not a
			// ResponseCommon<MitamaSellExec>.
			set
			{
				this.response.sellExec = (value as ResponseCommon<MitamaSellExec>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaSellExecService.Request request = new MitamaSellExecService.Request();

		public MitamaSellExecService.Response response = new MitamaSellExecService.Response();

		public class Request
		{
			/// <summary>
			/// Starts as null until the caller assigns an array.
			/// </summary>
			public int[] user_mitama_ids;
		}

		public class Response
		{
			public ResponseCommon<MitamaSellExec> sellExec;
		}
	}
}
