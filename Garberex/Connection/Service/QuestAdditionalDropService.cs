/*
 * Calls "/api/quest/additional_drop" as a POST with an empty request, and keeps the
 * ResponseCommon<QuestAdditionalDrop> result in response.questAdditionalDrop.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestAdditionalDropService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/quest/additional_drop";
			}
		}

		public override object requestData
		{
			get
			{
				return this.request;
			}
		}

		/// <summary>
		/// Selects POST with an empty Request, the same pairing QuestContinueService and
		/// QuestRetireService use.
		/// </summary>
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
				return this.response.questAdditionalDrop;
			}
			// Any value that is not a ResponseCommon<QuestAdditionalDrop> becomes null through the
			// as cast.
			set
			{
				this.response.questAdditionalDrop = (value as ResponseCommon<QuestAdditionalDrop>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public QuestAdditionalDropService.Request request = new QuestAdditionalDropService.Request();

		public QuestAdditionalDropService.Response response = new QuestAdditionalDropService.Response();

		/// <summary>
		/// Empty; there is nothing to set.
		/// </summary>
		public class Request
		{
		}

		public class Response
		{
			public ResponseCommon<QuestAdditionalDrop> questAdditionalDrop;
		}
	}
}
