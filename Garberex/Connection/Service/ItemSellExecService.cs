/*
 * Describes the POST call on the "/api/mitama/sell/item_exec" path. The caller sets
 * request.item_id and request.num, and the reply is held in response.itemSell as
 * ResponseCommon<ItemSellExec>.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class ItemSellExecService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
			/// <summary>
			/// Both are ints and default to 0 when left unset.
			/// </summary>
			public int item_id;
			public int num;
		}

		public class Response{
			public ResponseCommon<ItemSellExec> itemSell;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/mitama/sell/item_exec";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.itemSell;
			}
			set {
				// A value of another type becomes null through the as cast.
				response.itemSell = value as ResponseCommon<ItemSellExec>;
			}
		}

		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}

		#endregion
	}
}
