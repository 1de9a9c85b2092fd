/*
 * Fills the expedition result header from the parent scene's completion data. It sets the
 * success-level banner sprite and animates it: scale from zero, then a looping pulse. It loads the
 * mitama and enemy icons and waits for them. It then writes the expedition name, enemy, strength,
 * attribute icon, place, required time, mitama name and level, and proficiency into their widgets.
 * Each widget is only touched when it is linked and the data it needs is present.
 */
using UnityEngine;
using DG.Tweening;


using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Garberex.Panel;
using Garberex.Utility;

using Garberex.Const; 

namespace Garberex
{
    namespace Scene
    {
        namespace ExpenditionResult
        {
            /// <summary>
            /// Panel for the upper part of the expedition result screen. Its work all happens in
            /// OnInitialize.
            /// </summary>
            [RequireComponent(typeof(UIPanel))]
            public class TopPanel : BasePanel
            {
                /// <summary>
                /// Inspector entry that maps a success level (id) to the banner sprite for that
                /// level.
                /// </summary>
                [Serializable]
                private class ResultTextSetting
                {
                    public int id;
                    public string sprite_name;
                }

                [SerializeField]
                private UISprite _ResultTextSprite;
                [SerializeField]
                private List<ResultTextSetting> _ResultTextSettings = new List<ResultTextSetting>();

                [SerializeField]
                private UILabel _ExpenditionName;

                [SerializeField]
                private UILabel _ExpenditionEnemyName;

                [SerializeField]
                private UILabel _ExpenditionStrengthName;
                
                [SerializeField]
                private UISprite _EnemyAttrIconSprite;

                [SerializeField]
                private UILabel _ExpenditionPlaceLabel;

                [SerializeField]
                private UILabel _RemainTimeLabel;

                [SerializeField]
                private UILabel _MitamaNameLabel;

                [SerializeField]
                private UILabel _MitamaLevelLabel;

                [SerializeField]
                private UILabel _ProficiencyLabel;

                [SerializeField]
                private UITexture _MitamaIconTexture;

                [SerializeField]
                private UITexture _EnemyIconTexture;

                /// <summary>
                /// 初期化
                /// </summary>
                /// <returns>The initialize.</returns>
                protected override IEnumerator OnInitialize()
                {
                    //成功度テキストの切り替え
                    if (this._ResultTextSprite)
                    {
                        if (null != this.ParentScene && this.ParentScene.sceneParam != null && this.ParentScene.sceneParam.expenditionCompleteData != null)
                        {
                            // The first entry whose id matches success_level wins. With no match,
                            // or an empty sprite name, the sprite set in the prefab stays.
                            ResultTextSetting setting = this._ResultTextSettings.FirstOrDefault((ResultTextSetting a) => { return a.id == this.ParentScene.sceneParam.expenditionCompleteData.success_level; });
                            if (setting != null && !string.IsNullOrEmpty(setting.sprite_name))
                            {
                                this._ResultTextSprite.spriteName = setting.sprite_name;
                                // Resizes the widget to the new sprite's native size, since
                                // banners for different levels may differ in size.
                                this._ResultTextSprite.MakePixelPerfect();
                            }
                        }
                        // The banner starts invisible at scale zero. It then grows to full size
                        // over one second, and the OutBack ease overshoots slightly before
                        // settling.
                        this._ResultTextSprite.cachedTransform.localScale = Vector3.zero;
                        this._ResultTextSprite.cachedTransform.DOScale(1, 1).SetEase(Ease.OutBack).OnComplete(() =>
                            {
                                // After the grow tween ends, a 0.1 punch over 0.5 seconds repeats
                                // forever (-1 loops) in yoyo mode, giving a steady pulse.
                                this._ResultTextSprite.cachedTransform.DOPunchScale(Vector3.one * 0.1f, 0.5f, 1, 1f).SetLoops(-1, LoopType.Yoyo);
                            });
                    }

                    Garberex.Connection.Model.Common.ExpenditionStatus expendition_status_data = (null != this.ParentScene && this.ParentScene.sceneParam != null && this.ParentScene.sceneParam.expenditionCompleteData != null) ? this.ParentScene.sceneParam.expenditionCompleteData.status : null;
                    if (expendition_status_data != null)
                    {                        
                        // Both loads are gated on MitamaIconCache, so the enemy icon is not loaded
                        // when that cache is missing. The loads are awaited before the textures
                        // are assigned below.
                        if (this.MitamaIconCache)
                        {
                            if (expendition_status_data.mitama != null)
                            {
                                yield return this.MitamaIconCache.Load(new Garberex.Connection.Model.Common.UserMitama[] {expendition_status_data.mitama});
                            }
                            if (expendition_status_data.expendition != null)
                            {
                                yield return this.DemonIconCache.Load(new int[] {expendition_status_data.expendition.icon_id });
                            }
                        }

                        if (this._ExpenditionName && expendition_status_data.expendition != null)
                        {
                            this._ExpenditionName.text = expendition_status_data.expendition.name;
                        }

                        if (this._ExpenditionEnemyName && expendition_status_data.expendition != null)
                        {
                            this._ExpenditionEnemyName.text = expendition_status_data.expendition.enemy_name;
                        }

                        if (this._ExpenditionStrengthName && expendition_status_data.expendition != null)
                        {
                            this._ExpenditionStrengthName.text = ConstExpendition.GetStrengthText(expendition_status_data.expendition.strength);
                        }

                        if (this._EnemyAttrIconSprite && expendition_status_data.expendition != null)
                        {
                            string attrIcon = string.Empty;
                            // attr is cast to the enum. Any value outside the listed cases falls
                            // to default and shows "icon_mu", like None.
                            switch ((ConstCommon.AttrType)expendition_status_data.expendition.attr)
                            {
                                case ConstCommon.AttrType.Sin:
                                    attrIcon = "icon_sin";
                                    break;
                                case ConstCommon.AttrType.Gi:
                                    attrIcon = "icon_gi";
                                    break;
                                case ConstCommon.AttrType.Tai:
                                    attrIcon = "icon_tai";
                                    break;
                                case ConstCommon.AttrType.All:
                                    attrIcon = "icon_zen";
                                    break;
                                case ConstCommon.AttrType.None:
                                default:
                                    attrIcon = "icon_mu";
                                    break;
                            }
                            this._EnemyAttrIconSprite.spriteName = attrIcon;
                        }

                        if (this._ExpenditionPlaceLabel && expendition_status_data.expendition != null)
                        {
                            this._ExpenditionPlaceLabel.text = expendition_status_data.expendition.place_name;
                        }

                        if (this._RemainTimeLabel)
                        {
                            // required_time is in seconds and is shown as HH:MM:SS. For 3725:
                            // 3725/3600 = 1, (3725/60)%60 = 62%60 = 2, and 3725%60 = 5, giving
                            // "01:02:05". Hours are not wrapped, so 90000 shows "25:00:00".
                            this._RemainTimeLabel.text = string.Format("{0:D2}:{1:D2}:{2:D2}", expendition_status_data.required_time / 3600, (expendition_status_data.required_time/60) % 60, expendition_status_data.required_time % 60);
                        }

                        if (this._MitamaNameLabel && expendition_status_data.mitama != null)
                        {
                            // The display name comes from the mitama definition nested inside the
                            // user's mitama record.
                            this._MitamaNameLabel.text = expendition_status_data.mitama.mitama.name;
                        }

                        if (this._MitamaLevelLabel && expendition_status_data.mitama != null)
                        {
                            // Shown with a "Lv." prefix, for example level 12 becomes "Lv.12".
                            this._MitamaLevelLabel.text = "Lv." + expendition_status_data.mitama.level.ToString();
                        }

                        if (this._ProficiencyLabel && expendition_status_data.expendition != null)
                        {
                            this._ProficiencyLabel.text = expendition_status_data.expendition.proficiency.ToString();
                        }

                        // The texture is taken from the parent scene's cache after the loads
                        // above, so Get should find the loaded icon.
                        if (this._MitamaIconTexture && this.ParentScene && this.ParentScene.CacheMitamaIcon)
                        {
                            this._MitamaIconTexture.mainTexture = this.ParentScene.CacheMitamaIcon.Get(expendition_status_data.mitama);
                        }

                        if (this._EnemyIconTexture && this.ParentScene && this.ParentScene.CacheDemonIcon && expendition_status_data.expendition != null)
                        {
                            // The enemy icon is looked up by the same icon_id that was loaded
                            // earlier.
                            this._EnemyIconTexture.mainTexture = this.ParentScene.CacheDemonIcon.Get(expendition_status_data.expendition.icon_id);
                        }
                    }                    

                    // Waits one frame before initialization is reported as finished.
                    yield return null;
                }
            }
        }
    }
}
