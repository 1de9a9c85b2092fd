/*
 * Exposes, through the UserMitamaGrid target base, the mitama of the MitamaViewCtrl on the same
 * object. The component is looked up once, and the property returns null when it is absent.
 */
using UnityEngine;

using Garberex.UI;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.Expendition.DestinationSelectMitama
{
	[RequireComponent(typeof(MitamaViewCtrl))]
	public class MitamaGridTarget : UserMitamaGridTarget
	{
		private MitamaViewCtrl _cache_mitama_view = null;
		private MitamaViewCtrl CacheMitamaView
		{
			get
			{
				return _cache_mitama_view ?? ( _cache_mitama_view = GetComponent<MitamaViewCtrl>() );
			}
		}


		public override UserMitama MitamaData
		{
			get
			{
				if( null != CacheMitamaView )
				{
					return CacheMitamaView.MitamaData;
				}
				return null;
			}
		}
	}
}
