/*
 * Sends a POST to "/api/mitama/union/check" with a base id and a materials array, and stores the
 * ResponseCommon<MitamaUnionCheck> result in response.mitamaUnionCheck. MitamaUnionExecService
 * adds skill_material to the same request shape.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;
using Newtonsoft.Json;

namespace Garberex.Connection.Service
{
	public class MitamaUnionCheckService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/union/check";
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
				return this.response.mitamaUnionCheck;
			}
			set
			{
				this.response.mitamaUnionCheck = (value as ResponseCommon<MitamaUnionCheck>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaUnionCheckService.Request request = new MitamaUnionCheckService.Request();

		public MitamaUnionCheckService.Response response = new MitamaUnionCheckService.Response();

		public class Request
		{
			/// <summary>
			/// Since base is a C# keyword, the field is named base_id, and Newtonsoft.Json's
			/// JsonProperty writes and reads it under the key "base".
			/// </summary>
			[JsonProperty("base")]
			public int base_id;

			/// <summary>
			/// Null until assigned.
			/// </summary>
			public UnionMaterials[] materials;
		}

		public class Response
		{
			public ResponseCommon<MitamaUnionCheck> mitamaUnionCheck;
		}
	}
}
