/*
 * Defines a POST to "/api/mitama/evolution/exec" for one user_mitama_id, with the
 * ResponseCommon<MitamaEvolutionExec> result kept in response.evolutionExec.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaEvolutionExecService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/evolution/exec";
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
				return this.response.evolutionExec;
			}
			// Because of the as cast, a value of any other type leaves evolutionExec null rather
			// than raising a cast error.
			set
			{
				this.response.evolutionExec = (value as ResponseCommon<MitamaEvolutionExec>);
			}
		}

		/// <summary>
		/// Adds no handling of its own; all callback work is the base class's.
		/// </summary>
		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaEvolutionExecService.Request request = new MitamaEvolutionExecService.Request();

		public MitamaEvolutionExecService.Response response = new MitamaEvolutionExecService.Response();

		public class Request
		{
			/// <summary>
			/// Left unset, it stays 0, the int default.
			/// </summary>
			public int user_mitama_id;
		}

		public class Response
		{
			public ResponseCommon<MitamaEvolutionExec> evolutionExec;
		}
	}
}
