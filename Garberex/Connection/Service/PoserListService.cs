/*
 * Fetches "/api/poser/list" by GET with count, offset and sort, and keeps the
 * ResponseCommon<PoserList> result in response.poserList.
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class PoserListService : ServiceBase
	{
		public override string url
		{
			get
			{
				return "/api/poser/list";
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
				return this.response.poserList;
			}
			// A value that is not a ResponseCommon<PoserList> makes the as cast yield null.
			set
			{
				this.response.poserList = (value as ResponseCommon<PoserList>);
			}
		}

		public override void OnServiceCallBack(ServiceCallBackEvent e)
		{
			base.OnServiceCallBack(e);
		}

		public PoserListService.Request request = new PoserListService.Request();

		public PoserListService.Response response = new PoserListService.Response();

		/// <summary>
		/// All three ints start at 0, so an untouched request holds count 0, offset 0 and sort 0.
		/// </summary>
		public class Request
		{
			public int count;

			public int offset;

			public int sort;
		}

		public class Response
		{
			public ResponseCommon<PoserList> poserList;
		}
	}
}
