/*
 * Shows the result panel after a union or evolution. SetMitamaDetail writes the level and stats
 * from before and after side by side, wrapped in NGUI color markup. It also starts a coroutine
 * that loads the resulting mitama's animated unit prefab from an asset bundle and places it under
 * _ssUnitPos. The spawned unit is kept in MitamaSsUnit until OnClickCloseButton destroys it and
 * closes the panel through the base class's onClose.
 */
namespace Garberex.Scene.MitamaLab
{
    using UnityEngine;
    using System.Collections;
    using Garberex.Helper;
    using Garberex.UI;
    using Garberex.Utility.NotEditor;
    using Debug = Garberex.Utility.NotEditor.Debug;
    //合体、進化時専用のResult画面
    public class MitamaLabResult : CommonPanelSlideBase
    {
        [SerializeField]
        GameObject _ssUnitPos;
        [SerializeField]
        UITexture _mitamaImage;

        [SerializeField]
        UILabel _mitamaName;

        [SerializeField]
        UILabel _before_Level;
        [SerializeField]
        UILabel _before_HP;
        [SerializeField]
        UILabel _before_AT;
        [SerializeField]
        UILabel _before_DF;
        [SerializeField]
        UILabel _before_SP;
        [SerializeField]
        UILabel _after_Level;
        [SerializeField]
        UILabel _after_HP;
        [SerializeField]
        UILabel _after_AT;
        [SerializeField]
        UILabel _after_DF;
        [SerializeField]
        UILabel _after_SP;
        [SerializeField]
        UILabel _skill_1;
        [SerializeField]
        UILabel _skill_1_desc;
        [SerializeField]
        UILabel _skill_1_num;
        [SerializeField]
        UILabel _sp_Skill;
        [SerializeField]
        UILabel _sp_Skill_desc;
        [SerializeField]
        UILabel _sp_Skill_num;
        public UIButton _closeButton;

        /// <summary>
        /// Instance spawned by loadSSUnit; it stays null until the load succeeds.
        /// </summary>
        GameObject MitamaSsUnit;

        /// <summary>
        /// 更新前ミタマ情報
        /// </summary>
        public Connection.Model.Common.UserMitama beforeMitama { get; set; }

        /// <summary>
        /// 更新後ミタマ情報
        /// </summary>
        public Connection.Model.Common.UserMitama afterMitama { get; set; }

        /// <summary>
        /// Sets the mitama detail.
        /// </summary>
        /// <param name="before">Before.</param>
        /// <param name="after">After.</param>
        public void SetMitamaDetail(Connection.Model.Common.UserMitama before, Connection.Model.Common.UserMitama after)
        {

            beforeMitama = before;
            afterMitama = after;

            if (beforeMitama != null)
            {  
            // The before and after blocks are independent: a null argument leaves that side's
            // labels with their previous text. Each value is wrapped in an NGUI color tag, and [-]
            // ends the color.
            this._before_Level.text = string.Format("[F6CB02FF]{0}[-]", TextHelper.createMitamaLevelString(beforeMitama.level));

				_before_HP.text = string.Format("[F6CB02FF]{0}[-]", beforeMitama.status.hp); 
				_before_AT.text = string.Format("[F6CB02FF]{0}[-]", beforeMitama.status.attack); 
				_before_DF.text = string.Format("[F6CB02FF]{0}[-]", beforeMitama.status.defense); 
				_before_SP.text = string.Format("[F6CB02FF]{0}[-]", beforeMitama.status.speed);
            }

            if (afterMitama != null)
            {
				// The unit load runs asynchronously, so the labels below are filled before the
				// model appears.
				StartCoroutine(loadSSUnit(afterMitama.mitama.item_id.ToString()));
                _mitamaName.text = afterMitama.mitama.name;
                this._after_Level.text = string.Format("[F6CB02FF]{0}[-]", TextHelper.createMitamaLevelString(afterMitama.level));
 
				_after_HP.text = string.Format("[F6CB02FF]{0}[-]", afterMitama.status.hp); 
				_after_AT.text = string.Format("[F6CB02FF]{0}[-]", afterMitama.status.attack); 
				_after_DF.text = string.Format("[F6CB02FF]{0}[-]", afterMitama.status.defense); 
				_after_SP.text = string.Format("[F6CB02FF]{0}[-]", afterMitama.status.speed);

				// skill1 is read without a null check, so an after mitama passed here must carry
				// skill1.
				_skill_1.text = string.Format("[04BDE0FF]{0}[-]", afterMitama.skill1.name); 
                _skill_1_desc.text = afterMitama.skill1.description;
				_skill_1_num.text = afterMitama.skill1.cool_turn.ToString(); 

                // Without a side skill, the three side-skill labels are not cleared and keep their
                // earlier text.
                if ( afterMitama.mitama.side_skill != null)
                {
					_sp_Skill.text = string.Format("[CF0FB0FF]{0}[-]", afterMitama.mitama.side_skill.name); 
                    _sp_Skill_desc.text = afterMitama.mitama.side_skill.description;
					_sp_Skill_num.text = TextHelper.GetSideSkillAvailableString(afterMitama.mitama.side_skill.id);
                }
            }
        }

        IEnumerator loadMitamaImage( string mitama_id )
        {
            // Loads a Texture2D named by the id from the mitama/main.unity3d bundle. The result is
            // assigned even after the error log, so a failed load leaves the image without a
            // texture.
            AssetBundleLoadAssetOperation mitamaMainRequest = AssetBundleManager.LoadAssetAsync("mitama/main.unity3d", mitama_id, typeof(Texture2D));
            if (mitamaMainRequest == null)
            {
                Debug.LogError("AssetBundleLoadAssetOperation is null");
                yield break;
            }

            yield return StartCoroutine(mitamaMainRequest);

            Texture2D ABTexture = mitamaMainRequest.GetAsset<Texture2D>();
            if (ABTexture == null)
            {
                Debug.LogError(string.Format("画像読み込みできませんでした => {0} mitama/main.unity3d", mitama_id));
            }

            _mitamaImage.mainTexture = ABTexture;
        }

		IEnumerator loadSSUnit( string mitama_id )
		{
			// Asset and bundle names are built from the id. For id 1001, the asset is unit1001 in
			// assets/bundle/sspj/unit/unit1001/prefab/unit1001.unity3d.
			string assetName = "unit" + mitama_id;
			string bundleName = string.Format("assets/bundle/sspj/unit/{0}/prefab/{0}.unity3d", assetName);

			AssetBundleLoadAssetOperation sspjRequest = AssetBundleManager.LoadAssetAsync(bundleName, assetName, typeof(GameObject));
			if (sspjRequest == null)
			{
				Debug.LogError("AssetBundleLoadAssetOperation is null");
				yield break;
			}

			// Wait for the prefab
			yield return StartCoroutine(sspjRequest);

			GameObject sspjPrefab = sspjRequest.GetAsset<GameObject>();
			if (sspjPrefab == null)
			{
				Debug.LogError("SSPJ prefab を読み込めませんでした: " + assetName);
			}
			else
			{
				Debug.Log("SSPJ prefab 読み込み完了: " + assetName);

				// The instance is parented under _ssUnitPos with zero offset and unit scale, and
				// placed on the Animation layer. A failed load leaves MitamaSsUnit unset.
				MitamaSsUnit = MonoBehaviour.Instantiate(sspjPrefab) as GameObject;
				MitamaSsUnit.transform.parent = _ssUnitPos.transform;
				MitamaSsUnit.transform.localPosition = Vector3.zero;
				MitamaSsUnit.transform.localScale = new Vector3( 1f, 1f, 1f );
				MitamaSsUnit.layer = LayerMask.NameToLayer("Animation");
			}
		}

        public void OnClickCloseButton()
        {
            // Destroys the spawned unit before closing, so it does not outlive the panel.
            Destroy(MitamaSsUnit);
            onClose();
        }
    }
}
