/*
 * Slot that shows one chosen material in the mitama lab. SetMaterialImage stores the item and
 * loads its icon according to matType, and the remove button is enabled only while the slot holds
 * an item. RemoveImage clears the display and matType, then passes the slot to
 * MitamaCombinationScene.MaterialRemoveSetting.
 */
using UnityEngine;
using Garberex.Textures;
using Garberex.Utility;
using Garberex.Const;
using NotEditor = Garberex.Utility.NotEditor;


namespace Garberex.Scene.MitamaLab
{
	public class UnionMaterial : MonoBehaviour
	{
		#region public properties
		public int materialIndex;
		/// <summary>
		/// Must be set before SetMaterialImage, because it decides which id the icon is loaded
		/// from.
		/// </summary>
		public ConstMitamaLab.MaterialType matType {get; set;}
		public MitamaItem mitamaItem{get; set;}
		#endregion
		
		#region inspector
		[SerializeField]
		private UITexture materialIcon = null;
		public UIButton removeButton;
		#endregion
		
		/// <summary>
		/// Handles a slot whose item was assigned before Start runs.
		/// </summary>
		void Start()
		{
			if(this.mitamaItem == null)
			{
				this.removeButton.isEnabled = false;
			}
			else
			{
				this.removeButton.isEnabled = true;
			}
		}
		
		#region public methods
		public void SetMaterialImage( MitamaItem target)
		{
			this.mitamaItem = target;
			
			if(this.mitamaItem != null)
			{
				// Without a TextureManager the icon keeps its previous texture, but the remove
				// button is still enabled below.
				if (SingletonMonoBehaviour<TextureManager>.Instance)
				{
					switch( this.matType )
					{
						case ConstMitamaLab.MaterialType.MITAMA:
							// MITAMA items load the icon from the mitama's item_id, while UNION
							// and EVOL items use the item's asset_id.
							this.materialIcon.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture(this.mitamaItem.mitamaInfo.mitama.item_id.ToString());
							break;
						case ConstMitamaLab.MaterialType.UNION:
						case ConstMitamaLab.MaterialType.EVOL:
							this.materialIcon.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture(this.mitamaItem.itemInfo.item.asset_id.ToString());
							break;
						default:
							NotEditor.Debug.LogWarning("種別が設定されていません");
							break;
					}
				}
				this.removeButton.isEnabled = true;
			}
			else
			{
				this.materialIcon.mainTexture = null;
				this.removeButton.isEnabled = false;
			}
		}
		
		public void RemoveImage()
		{
			// mitamaItem keeps its value; only matType, the button and the icon are reset before
			// the scene is called.
			this.matType = ConstMitamaLab.MaterialType.NONE;
			this.removeButton.isEnabled = false;
			this.materialIcon.mainTexture = null;
			
			SceneRoot<MitamaCombinationScene>.Instance.MaterialRemoveSetting(this);
		}
		#endregion
	}
}
