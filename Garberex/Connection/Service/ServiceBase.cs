/*
 * Base contract for the API calls. Subclasses give the path, method, request object and response
 * slot, and may override the mask and auth defaults. A call is signalled by raising
 * ServiceCallBack with an event that wraps the service itself.
 */
using System;
using UnityEngine;

namespace Garberex.Connection.Service
{
	public abstract class ServiceBase
	{
		public abstract string url {
			get;
		}

		public abstract object requestData
		{
			get;
		}

		public abstract object responseData
		{
			get;set;
		}

		public abstract ServiceType type
		{
			get;
		}

		public event EventHandler<ServiceCallBackEvent> ServiceCallBack;

		public virtual void OnServiceCallBack(ServiceCallBackEvent e)
		{
			// Copying the delegate first means a handler removed on another thread after the null
			// check cannot make the call throw.
			EventHandler<ServiceCallBackEvent> handler = ServiceCallBack;
			if (handler != null) {
				handler (this, e);
			} else {
				Debug.LogWarning("not found ServiceCallBack");
			}
		}

		public virtual bool isShowMask 
		{
			get
			{
				return true;
			}
		}

		public virtual AuthType authType 
		{
			get
			{
				return AuthType.USER;
			}
		}
	}

	public class ServiceCallBackEvent : EventArgs 
	{
		private ServiceBase service;

		public ServiceCallBackEvent(ServiceBase sb)
		{
			service = sb;
		}

		public ServiceBase result
		{
			get { return service; }
		}
	}
}
