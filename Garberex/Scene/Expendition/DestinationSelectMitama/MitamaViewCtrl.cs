/*
 * Shows one owned mitama in the selection grid: its level text, its icon from the parent panel's
 * cache, and masks marking a mitama that is on an expedition or in a party. The submit button
 * forwards a tap to OnSelect only when neither flag is set. The owning panel calls Select and
 * UnSelect to move a highlight between views.
 */
using UnityEngine;
using System;

using Garberex.Scene.Expendition;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.Expendition.DestinationSelectMitama
{
	public class MitamaViewCtrl : MonoBehaviour
	{
		[SerializeField] private UIButton _SubmitButton = null;
		[SerializeField] private UILabel _LevelLabel = null;
		[SerializeField] private UISprite _SelectMask = null;
		[SerializeField] private UISprite _ExpenditionMask = null;
		[SerializeField] private UITexture _MitamaIconTexture = null;
		[SerializeField] private UISprite _PartyMask = null;

		public UserMitama MitamaData { get; private set; }

		/// <summary>
		/// True when the mitama is on an expedition or in a party. A view with no data is never
		/// blocked.
		/// </summary>
		public bool invalidSelect
		{
			get { return isExpenditioning || isPartyOrganizationing; }
		}

		public bool isExpenditioning { get { return MitamaData == null ? false : MitamaData.is_during_expendition; } }
		public bool isPartyOrganizationing { get { return MitamaData == null ? false : MitamaData.is_party_member; } }

		public System.Action<MitamaViewCtrl> OnSelect = (a) =>
		{
		};


		void Start()
		{
			if( _SubmitButton )
			{
				EventDelegate.Add( _SubmitButton.onClick, () =>
				{
					if( invalidSelect )
					{
						return;
					}

					OnSelect( this );
				});
			}
		}

		public void OnInitialize( BasePanel parent, UserMitama mitamaData )
		{
			MitamaData = mitamaData;
			if( MitamaData == null )
			{
				return;
			}

			if( _LevelLabel )
			{
				_LevelLabel.text = Helper.TextHelper.createMitamaLevelString( mitamaData.level );
			}
			if( _ExpenditionMask )
			{
				NGUITools.SetActive( _ExpenditionMask.gameObject, isExpenditioning );
			}
			if( _PartyMask )
			{
				NGUITools.SetActive( _PartyMask.gameObject, isPartyOrganizationing );
			}

			if( _MitamaIconTexture && parent && parent.MitamaIconCache )
			{
				_MitamaIconTexture.mainTexture = parent.MitamaIconCache.Get( mitamaData );
			}

			// Every view that has data starts without the highlight, whatever state its prefab was
			// in.
			UnSelect();
		}

		public void Select()
		{
			if( _SelectMask )
			{
				NGUITools.SetActive( _SelectMask.gameObject, true );
			}
		}

		public void UnSelect()
		{
			if( _SelectMask )
			{
				NGUITools.SetActive( _SelectMask.gameObject, false );
			}
		}
	}
}
