/*
 * Fetches "/api/mitama/evolution/list" by GET with no parameters, and keeps the result as
 * ResponseCommon<MitamaEvolutionList> in response.evolutionList.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class MitamaEvolutionListService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/mitama/evolution/list";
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
				return ServiceType.GET;
			}
		}

		public override object responseData
		{
			get
			{
				return this.response.evolutionList;
			}
			// The as cast turns a value of the wrong type into null, so readers of evolutionList
			// should expect null.
			set
			{
				this.response.evolutionList = (value as ResponseCommon<MitamaEvolutionList>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public MitamaEvolutionListService.Request request = new MitamaEvolutionListService.Request();

		public MitamaEvolutionListService.Response response = new MitamaEvolutionListService.Response();

		/// <summary>
		/// Has no fields, so requestData returns an object with nothing to set.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<MitamaEvolutionList> evolutionList;
		}
	}
}
