/*
 * Sends a POST to "/api/mitama/union/exec" with base_id, one skill_material and a materials array,
 * and keeps the ResponseCommon<MitamaUnionExec> result in response.unionExec.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;
using Newtonsoft.Json;

namespace Garberex.Connection.Service
{
	public class MitamaUnionExecService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/union/exec";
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
				return this.response.unionExec;
			}
			set
			{
				this.response.unionExec = (value as ResponseCommon<MitamaUnionExec>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaUnionExecService.Request request = new MitamaUnionExecService.Request();

		public MitamaUnionExecService.Response response = new MitamaUnionExecService.Response();

		public class Request
		{
			/// <summary>
			/// Newtonsoft.Json maps base_id to the JSON key "base". The field itself cannot take
			/// that name without escaping, since base is a C# keyword.
			/// </summary>
			[JsonProperty("base")]
			public int base_id;

			/// <summary>
			/// A single UnionMaterials, unlike materials, which is an array.
			/// </summary>
			public UnionMaterials skill_material;

			public UnionMaterials[] materials;
		}

		public class Response
		{
			public ResponseCommon<MitamaUnionExec> unionExec;
		}
	}
}
