/*
 * Battle panel update call that posts a single battle_operation integer to the user update path
 * and keeps the reply in response.userUpdateBattleOperation.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	// バトルパネル更新
	public class UserUpdateBattleOperationService : ServiceBase {

		public Request request = new Request();

		public class Request
		{
			/// <summary>
			/// This is an int field, so it is 0 unless the caller sets it.
			/// </summary>
			public int battle_operation;
		}

		public Response response = new Response();

		public class Response
		{
			public ResponseCommon<UserUpdateBattleOperation> userUpdateBattleOperation;
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}
		public override string url
		{
			get
			{
				return "/api/user/update_battle_operation";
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
				// Null until the setter receives a ResponseCommon of UserUpdateBattleOperation;
				// values of other types also give null.
				return response.userUpdateBattleOperation;
			}
			set
			{
				response.userUpdateBattleOperation = value as ResponseCommon<UserUpdateBattleOperation>;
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
