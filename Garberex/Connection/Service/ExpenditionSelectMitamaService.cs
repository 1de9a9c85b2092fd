/*
 * Describes the GET call on the select_mitama path for expendition. No request fields are sent,
 * and the reply is held in response.expenditionSelectMitama as
 * ResponseCommon<ExpenditionSelectMitama>.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ExpenditionSelectMitamaService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
		}

		public class Response{
			public ResponseCommon<ExpenditionSelectMitama> expenditionSelectMitama;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/expendition/select_mitama";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.expenditionSelectMitama;
			}
			set {
				// The as cast stores null for values of other types, so the field may be null
				// after a mismatched reply.
				response.expenditionSelectMitama = value as ResponseCommon<ExpenditionSelectMitama>;
			}
		}

		public override ServiceType type {
			get {
				return ServiceType.GET;
			}
		}

		#endregion
	}
}
