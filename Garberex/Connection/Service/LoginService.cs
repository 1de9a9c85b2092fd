/*
 * Describes the POST login call. Creating the service also builds a Request, whose constructor
 * fills the device fields from Unity's SystemInfo, so only user_id is left for the caller. Unlike
 * most services, it overrides authType with LOGIN and isShowMask with false.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;

using UnityEngine;

namespace Garberex.Connection.Service {
	public class LoginService : ServiceBase {
		public Request request = new Request();
		public Response response = new Response();

		public class Request{
            /// <summary>
            /// The constructor does not set this, so it stays 0 unless the caller assigns it.
            /// </summary>
            public int user_id;
            public string os_name;
            public string os_version;
            public string device_model;
            public string device_uuid;
            /// <summary>
            /// Runs when the request field initializer creates the Request, so the device values
            /// are captured when the service object is created, not when the call is sent.
            /// </summary>
            public Request(){
                // Set to this fixed string on every platform; os_version below holds the value
                // that SystemInfo reports.
                this.os_name = "android";
                this.os_version = SystemInfo.operatingSystem;
                this.device_model = SystemInfo.deviceModel;
                // SystemInfo.deviceUniqueIdentifier is Unity's per-device id string.
                this.device_uuid = SystemInfo.deviceUniqueIdentifier;
            }
		}

		public class Response{
			public ResponseCommon<Login> login;
		}

		public override void OnServiceCallBack (ServiceCallBackEvent e)
		{
			base.OnServiceCallBack (e);
		}

		#region implemented abstract members of ServiceBase

		public override string url {
			get {
				return "/api/startup/login";
			}
		}

		public override object requestData {
			get {
				return this.request;
			}
		}

		public override object responseData {
			get {
				return this.response.login;
			}
			set {
                // A value of any other type is stored as null by the as cast.
                response.login = value as ResponseCommon<Login>;
			}
		}

		public override ServiceType type {
			get {
				return ServiceType.POST;
			}
		}

		/// <summary>
		/// Returns AuthType.LOGIN instead of the base class's value.
		/// </summary>
		public override AuthType authType {
			get {
				return AuthType.LOGIN;
			}
		}
        /// <summary>
        /// Overridden to return false for this call.
        /// </summary>
        public override bool isShowMask
        {
            get
            {
                return false;
            }
        }
		#endregion
	}
}
