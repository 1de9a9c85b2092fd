/*
 * Reuses QuestEndService's request, response and POST type, replacing only the url with
 * "/api/quest/gacha/end".
 */
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Service
{
	public class QuestGachaEndService : QuestEndService
	{
		public override string url
		{
			get
			{
				return "/api/quest/gacha/end";
			}
		}
	}
}
