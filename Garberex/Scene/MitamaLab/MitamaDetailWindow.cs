/*
 * Shows a mitama's name, level, attribute icon, rank, stats, skills and proficiency bar, together
 * with an animated unit prefab loaded from an asset bundle. SetMitamaDetailInfo fills the window
 * for an owned mitama using its current level, status and proficiency_percent.
 * SetBookMitamaDetailInfo fills it for a book entry, showing max_level as both levels, max_status,
 * and a full bar. Both setters start the loadSSUnit coroutine, which instantiates the prefab under
 * _ssUnitPos and keeps it in MitamaSsUnit. The labels are filled at once, but the unit appears
 * only when the load finishes. OnClickCloseButton destroys that instance and then closes through
 * the base class.
 */
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using System.Collections;
using Garberex.Const;
using Garberex.Helper;
using Garberex.UI;
using Garberex.Utility.NotEditor;
using UnityEngine;
using System.Collections.Generic;
using NotEditorDebug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene.MitamaLab
{
    /// <summary>
    /// Both setters write the same widgets, so whichever ran last decides what is shown. The skill2
    /// and side-skill labels are left untouched when that data is absent.
    /// </summary>
    public class MitamaDetailWindow : CommonPopWindowBase
    {
        ///
        /// 魂鑑の情報
        ///
        public UserMitama mitamaInfo { get; set; }

        public BookMitama bookMitamaInfo { get; set; }

        /// <summary>
        /// Parent for the instantiated unit, which is placed at its local origin.
        /// </summary>
        [SerializeField]
        GameObject _ssUnitPos;

        ///
        /// 魂鑑の名前
        ///
        [SerializeField]
        UITexture charaImage;

        [SerializeField]
        UILabel mitamaName_lbl;

        [SerializeField]
        UISprite attributeIcon;

        [SerializeField]
        UILabel level_current_lbl;

        [SerializeField]
        UILabel level_max_lbl;

        [SerializeField]
        UILabel hp_lbl;

        [SerializeField]
        UILabel atk_lbl;

        [SerializeField]
        UILabel def_lbl;

        [SerializeField]
        UILabel spd_lbl;

        [SerializeField]
        UILabel skill1_lbl;

        [SerializeField]
        UILabel skill1_desc_lbl;

        [SerializeField]
        UILabel skill1_num_lbl;

        [SerializeField]
        UILabel skill2_lbl;

        [SerializeField]
        UILabel skill2_desc_lbl;

        [SerializeField]
        UILabel skill2_num_lbl;

        [SerializeField]
        UILabel sideSkill_lbl;

        [SerializeField]
        UILabel sideSkill_desc_lbl;

        [SerializeField]
        UILabel sideSkill_num_lbl;

        [SerializeField]
        UISprite rank_sprite;

        [SerializeField]
        UIProgressBar bar_proficiency;

        static Dictionary<string, int> aml;

        static Dictionary<string, int> amm;

        public void SetMitamaDetailInfo(UserMitama target)
        {
            // The target is stored even when null. A null target leaves the window unchanged and
            // starts no load.
            mitamaInfo = target;

            if (mitamaInfo != null)
            {
                // The unit prefab is named from the mitama's item_id. The load runs as a
                // coroutine, so the code below runs before the unit exists.
                StartCoroutine(loadSSUnit(mitamaInfo.mitama.item_id.ToString()));

                mitamaName_lbl.text = mitamaInfo.mitama.name;
                level_current_lbl.text = TextHelper.toMitamaDetailLevelString(mitamaInfo.level);
                level_max_lbl.text = TextHelper.toMitamaDetailLevelString(mitamaInfo.mitama.max_level);

                string attrSNaSprName = string.Empty;
                // Sin, Gi and Tai each map to their own icon. All, and any value not listed, leave
                // the sprite name empty.
                switch (mitamaInfo.mitama.attr)
                {
                    case ConstCommon.AttrType.Sin:
                        attrSNaSprName = "icon_big_sin";
                        break;
                    case ConstCommon.AttrType.Gi:
                        attrSNaSprName = "icon_big_gi";
                        break;
                    case ConstCommon.AttrType.Tai:
                        attrSNaSprName = "icon_big_tai";
                        break;
                    case ConstCommon.AttrType.All:
                        attrSNaSprName = string.Empty;
                        break;
                    default:
                        break;
                }

                attributeIcon.spriteName = attrSNaSprName;

                string rankSprName = string.Empty;
                // Only the rank strings C, B, A, S and SS map to a sprite. Any other string gives
                // an empty sprite name.
                switch (mitamaInfo.mitama.rank)
                {
                    case "C":
                        rankSprName = "rank_c";
                        break;
                    case "B":
                        rankSprName = "rank_b";
                        break;
                    case "A":
                        rankSprName = "rank_a";
                        break;
                    case "S":
                        rankSprName = "rank_s";
                        break;
                    case "SS":
                        rankSprName = "rank_ss";
                        break;
                    default:
                        break;
                }

                rank_sprite.spriteName = rankSprName;

                hp_lbl.text = mitamaInfo.status.hp.ToString();
                atk_lbl.text = mitamaInfo.status.attack.ToString();
                def_lbl.text = mitamaInfo.status.defense.ToString();
                spd_lbl.text = mitamaInfo.status.speed.ToString();

                skill1_lbl.text = mitamaInfo.skill1.name;
                skill1_desc_lbl.text = mitamaInfo.skill1.description;
                skill1_num_lbl.text = mitamaInfo.skill1.cool_turn.ToString();

                // skill2 is optional. When it is null, the skill2 labels keep their earlier text.
                if (mitamaInfo.skill2 != null)
                {
                    skill2_lbl.text = mitamaInfo.skill2.name;
                    skill2_desc_lbl.text = mitamaInfo.skill2.description;
                    skill2_num_lbl.text = mitamaInfo.skill2.cool_turn.ToString();
                }

                // The side skill is optional. Its availability text comes from TextHelper, keyed
                // by the side skill's id.
                if (mitamaInfo.mitama.side_skill != null)
                {
                    sideSkill_lbl.text = mitamaInfo.mitama.side_skill.name;
                    sideSkill_desc_lbl.text = mitamaInfo.mitama.side_skill.description;
                    sideSkill_num_lbl.text = TextHelper.GetSideSkillAvailableString(mitamaInfo.mitama.side_skill.id);
                }

                // Divides by 100f so that an integer percent becomes a fraction for the bar
                // instead of being truncated. For example, 75 gives 0.75.
                bar_proficiency.value = mitamaInfo.proficiency_percent / 100f;
            }
        }

        public void SetBookMitamaDetailInfo(BookMitama target)
        {
            bookMitamaInfo = target;

            if (bookMitamaInfo != null)
            {
                StartCoroutine(loadSSUnit(bookMitamaInfo.mitama.item_id.ToString()));
                
                mitamaName_lbl.text = bookMitamaInfo.mitama.name;
                // A book entry has no current level of its own, so max_level fills both level
                // labels.
                level_current_lbl.text = TextHelper.toMitamaDetailLevelString(bookMitamaInfo.mitama.max_level);
                level_max_lbl.text = TextHelper.toMitamaDetailLevelString(bookMitamaInfo.mitama.max_level);

                string attrSNaSprName = string.Empty;
                switch (bookMitamaInfo.mitama.attr)
                {
                    case ConstCommon.AttrType.Sin:
                        attrSNaSprName = "icon_big_sin";
                        break;
                    case ConstCommon.AttrType.Gi:
                        attrSNaSprName = "icon_big_gi";
                        break;
                    case ConstCommon.AttrType.Tai:
                        attrSNaSprName = "icon_big_tai";
                        break;
                    case ConstCommon.AttrType.All:
                        attrSNaSprName = string.Empty;
                        break;
                    default:
                        break;
                }

                attributeIcon.spriteName = attrSNaSprName;

                string rankSprName = string.Empty;
                switch (bookMitamaInfo.mitama.rank)
                {
                    case "C":
                        rankSprName = "rank_c";
                        break;
                    case "B":
                        rankSprName = "rank_b";
                        break;
                    case "A":
                        rankSprName = "rank_a";
                        break;
                    case "S":
                        rankSprName = "rank_s";
                        break;
                    case "SS":
                        rankSprName = "rank_ss";
                        break;
                    default:
                        break;
                }

                rank_sprite.spriteName = rankSprName;
                // Book entries show the mitama's max_status values, not an owned instance's
                // status.
                hp_lbl.text = bookMitamaInfo.mitama.max_status.hp.ToString();
                atk_lbl.text = bookMitamaInfo.mitama.max_status.attack.ToString();
                def_lbl.text = bookMitamaInfo.mitama.max_status.defense.ToString();
                spd_lbl.text = bookMitamaInfo.mitama.max_status.speed.ToString();

                skill1_lbl.text = bookMitamaInfo.mitama.skill1.name;
                skill1_desc_lbl.text = bookMitamaInfo.mitama.skill1.description;
                skill1_num_lbl.text = bookMitamaInfo.mitama.skill1.cool_turn.ToString();

                if (bookMitamaInfo.mitama.skill2 != null)
                {
                    skill2_lbl.text = bookMitamaInfo.mitama.skill2.name;
                    skill2_desc_lbl.text = bookMitamaInfo.mitama.skill2.description;
                    skill2_num_lbl.text = bookMitamaInfo.mitama.skill2.cool_turn.ToString();
                }

                if (bookMitamaInfo.mitama.side_skill != null)
                {
                    sideSkill_lbl.text = bookMitamaInfo.mitama.side_skill.name;
                    sideSkill_desc_lbl.text = bookMitamaInfo.mitama.side_skill.description;
                    sideSkill_num_lbl.text = TextHelper.GetSideSkillAvailableString(bookMitamaInfo.mitama.side_skill.id);
                }

                // The bar is always full for a book entry.
                bar_proficiency.value = 1f;
            }
        }

        /// <summary>
        /// Loads a Texture2D named by mitama_id from "mitama/main.unity3d" into charaImage. If the
        /// request is null it logs and stops. If the asset is null it logs, but still assigns the
        /// null texture.
        /// </summary>
        IEnumerator loadMitamaImage(string mitama_id)
        {
            AssetBundleLoadAssetOperation mitamaMainRequest = AssetBundleManager.LoadAssetAsync(
                        "mitama/main.unity3d",
                        mitama_id,
                        typeof(Texture2D));

            if (mitamaMainRequest == null)
            {
                NotEditorDebug.LogError("AssetBundleLoadAssetOperation is null");
                yield break;
            }

            yield return StartCoroutine(mitamaMainRequest);

            Texture2D asset = mitamaMainRequest.GetAsset<Texture2D>();

            if (asset == null)
            {
                NotEditorDebug.LogError(string.Format("画像読み込みできませんでした => {0} {1}", mitama_id, "mitama/main.unity3d"));
            }
            //画像をセット
            charaImage.mainTexture = asset;
            charaImage.MakePixelPerfect();
        }

        /// <summary>
        /// Holds the unit instance from the most recent successful loadSSUnit. OnClickCloseButton
        /// destroys it.
        /// </summary>
        GameObject MitamaSsUnit;
        IEnumerator loadSSUnit(string mitama_id)
        {
            // For mitama_id "123", the asset is "unit123" and the bundle is
            // "assets/bundle/sspj/unit/unit123/prefab/unit123.unity3d".
            string assetName = "unit" + mitama_id;
            string bundleName = string.Format("assets/bundle/sspj/unit/{0}/prefab/{0}.unity3d", assetName);
            AssetBundleLoadAssetOperation abRequest = AssetBundleManager.LoadAssetAsync(bundleName, assetName, typeof(GameObject));

            if (abRequest == null)
            {
                NotEditorDebug.LogError("AssetBundleLoadAssetOperation is null");
                yield break;
            }
            // Waits for the bundle load to finish before reading the prefab.
            yield return StartCoroutine(abRequest);
            GameObject sspjPrefab = abRequest.GetAsset<GameObject>();

            if (sspjPrefab == null)
            {
                NotEditorDebug.LogError("SSPJ prefab を読み込めませんでした: " + assetName);
            }
            else
            {
                NotEditorDebug.Log("SSPJ prefab 読み込み完了: " + assetName);
                MitamaSsUnit = GameObject.Instantiate(sspjPrefab) as GameObject;
                // The position and scale are reset after parenting so that the unit sits at the
                // anchor's origin at unit scale.
                MitamaSsUnit.transform.parent = _ssUnitPos.transform;
                MitamaSsUnit.transform.localPosition = Vector3.zero;
                MitamaSsUnit.transform.localScale = new Vector3(1, 1, 1);
                // The layer is set on the root object only. Child objects keep their own layers.
                MitamaSsUnit.layer = LayerMask.NameToLayer("Animation");
            }
        }

        public void OnClickBeforeButton()
        {

        }

        public void OnClickAfterButton()
        {

        }

        public void OnClickCloseButton()
        {
            // Removes the instantiated unit first, then closes through onClose inherited from
            // CommonPopWindowBase.
            Destroy(MitamaSsUnit);
            this.onClose();
        }
    }
}
