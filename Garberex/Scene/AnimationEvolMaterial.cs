/*
 * Runs an animation of up to five items with matching material objects, using AnimationControl
 * children for the top, finish and numbered item slots. materialCount, which defaults to 1, sets
 * how many slots are in use. OnEnable caches the animator on each assigned item control, and only
 * then can SetMaterialSESettings attach the sound table for that count to the item animators.
 * SetChangeTextures puts one texture on each material object in use. The material controls are
 * never given animators, because only their renderers are touched. Counts outside 1 to 5 make both
 * setup methods do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Garberex.Utility;

namespace Garberex.Scene
{
	public class DebugSetParty
	{
		

	}



	public class AnimationEvolMaterial : MonoBehaviour {

		[SerializeField]
		AnimationControl _item_Top;
		[SerializeField]
		AnimationControl _item_Finish;
		[SerializeField]
		AnimationControl _item_1;
		[SerializeField]
		AnimationControl _item_2;
		[SerializeField]
		AnimationControl _item_3;
		[SerializeField]
		AnimationControl _item_4;
		[SerializeField]
		AnimationControl _item_5;

		[SerializeField]
		AnimationControl _materialItem_1;
		[SerializeField]
		AnimationControl _materialItem_2;
		[SerializeField]
		AnimationControl _materialItem_3;
		[SerializeField]
		AnimationControl _materialItem_4;
		[SerializeField]
		AnimationControl _materialItem_5;

		/// <summary>
		/// Valid values are 1 to 5, matching the five item and material slots.
		/// </summary>
		int _materialCount = 1;

		public int materialCount
		{
			get { return _materialCount;}
			set{ _materialCount = value;}
		}

		/// <summary>
		/// Each table lists the clip names used for one material count: one clip for count 1 up to
		/// six for count 5. Every entry plays se_shinka_3 at 0.41 seconds into its clip.
		/// </summary>
		List<AnimationControl.SESetList> itemSeSet1 = new List<AnimationControl.SESetList >(){
			new AnimationControl.SESetList(){ clipName = "item_1",
				seName = "se_shinka_3",
				playTime = 0.41f}
		};

		List<AnimationControl.SESetList> itemSeSet2 = new List<AnimationControl.SESetList >(){
			new AnimationControl.SESetList(){ clipName = "item_2_1",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_2_2",
				seName = "se_shinka_3",
				playTime = 0.41f}

		};

		List<AnimationControl.SESetList> itemSeSet3 = new List<AnimationControl.SESetList >(){
			new AnimationControl.SESetList(){ clipName = "item_3_1",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_3_2",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_3_3",
				seName = "se_shinka_3",
				playTime = 0.41f}

		};

		List<AnimationControl.SESetList> itemSeSet4 = new List<AnimationControl.SESetList >(){
			new AnimationControl.SESetList(){ clipName = "item_4_1",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_4_2",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_4_3",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_4_4",
				seName = "se_shinka_3",
				playTime = 0.41f}

		};

		List<AnimationControl.SESetList> itemSeSet5 = new List<AnimationControl.SESetList >(){
			new AnimationControl.SESetList(){ clipName = "item_5_1",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_5_2",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_5_3",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_5_4",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_5_5",
				seName = "se_shinka_3",
				playTime = 0.41f},

			new AnimationControl.SESetList(){ clipName = "item_5_6",
				seName = "se_shinka_3",
				playTime = 0.41f}

		};



		/// <summary>
		/// Null checks let a layout leave item slots unassigned. Slots that are used later still
		/// need their animator cached here.
		/// </summary>
		void OnEnable()
		{
			if (_item_Top != null){
				_item_Top.GetAnimator();
			}
			if (_item_Finish != null){
				_item_Finish.GetAnimator();
			}

			if (_item_1 != null) {
				_item_1.GetAnimator();
			}

			if (_item_2 != null) {
				_item_2.GetAnimator();
			}

			if (_item_3 != null) {
				_item_3.GetAnimator();
			}

			if (_item_4 != null) {
				_item_4.GetAnimator();
			}

			if (_item_5 != null) {
				_item_5.GetAnimator();
			}
		}

		/// <summary>
		/// Unlike OnEnable, this does not check for null, so _item_Top must be assigned.
		/// </summary>
		public void isEnableItemTop(bool enable)
		{
			_item_Top.gameObject.SetActive (enable);
		}

		public AnimationControl GetFinishAnimation(){
			return _item_Finish;
		}


		/// <summary>
		/// imageTextures must hold at least materialCount entries. Entry i goes to material slot i
		/// + 1, so count 3 uses [0] to [2] and ignores any extras.
		/// </summary>
		public void SetChangeTextures(Texture2D[] imageTextures)
		{
			
			switch (_materialCount) {
			case 1:
				_materialItem_1.ChangeTexture (imageTextures[0]);
				break;
			case 2:
				_materialItem_1.ChangeTexture (imageTextures [0]);
				_materialItem_2.ChangeTexture (imageTextures [1]);
				break;
			case 3:
				_materialItem_1.ChangeTexture (imageTextures [0]);
				_materialItem_2.ChangeTexture (imageTextures [1]);
				_materialItem_3.ChangeTexture (imageTextures [2]);
				break;
			case 4:
				_materialItem_1.ChangeTexture (imageTextures [0]);
				_materialItem_2.ChangeTexture (imageTextures [1]);
				_materialItem_3.ChangeTexture (imageTextures [2]);
				_materialItem_4.ChangeTexture (imageTextures [3]);
				break;
			case 5:
				_materialItem_1.ChangeTexture (imageTextures [0]);
				_materialItem_2.ChangeTexture (imageTextures [1]);
				_materialItem_3.ChangeTexture (imageTextures [2]);
				_materialItem_4.ChangeTexture (imageTextures [3]);
				_materialItem_5.ChangeTexture (imageTextures [4]);
				break;
			default:
				break;
			}

		}

		public void SetMaterialSESettings()
		{
			// Every item in use gets the same table for the count. For count 2, _item_1 and
			// _item_2 each receive itemSeSet2, and each adds events only to the clips named
			// item_2_1 or item_2_2 in its own controller. This must follow OnEnable, because
			// SetSESettings reads the cached animator.
			switch (_materialCount){
			case 1:
				_item_1.SetSESettings (itemSeSet1);
				break;
			case 2:
				_item_1.SetSESettings (itemSeSet2);
				_item_2.SetSESettings (itemSeSet2);
				break;
			case 3:
				_item_1.SetSESettings (itemSeSet3);
				_item_2.SetSESettings (itemSeSet3);
				_item_3.SetSESettings (itemSeSet3);
				break;
			case 4:
				_item_1.SetSESettings (itemSeSet4);
				_item_2.SetSESettings (itemSeSet4);
				_item_3.SetSESettings (itemSeSet4);
				_item_4.SetSESettings (itemSeSet4);
				break;
			case 5:
				_item_1.SetSESettings (itemSeSet5);
				_item_2.SetSESettings (itemSeSet5);
				_item_3.SetSESettings (itemSeSet5);
				_item_4.SetSESettings (itemSeSet5);
				_item_5.SetSESettings (itemSeSet5);
				break;
			default:
				break;


			}

		}
	}
}
