/*
 * Animates one mitama's experience and proficiency gains on the quest result screen. Initialize
 * takes the before and after values from the scene data, looks up growth rows for the starting and
 * final levels, and draws the starting bars. OnProcess is then called each frame with a running
 * elapsed time and advances a two-phase animation. The first phase fills the exp bar toward each
 * next level's threshold, stepping through level-ups with a sound and a punch effect until ExpTo
 * on the final level is reached. The second phase moves the proficiency bar from
 * ProficiencyRateFrom to ProficiencyRateTo over one second.
 */
using Garberex.Helper;
using Garberex.UI;
using Garberex.Utility;
using System.Collections;
using UnityEngine;

using Garberex.Audio;
using DG.Tweening;

namespace Garberex.Scene.QuestResult
{
    public sealed class MitamaView : MonoBehaviour
    {
        private Transform _cache_transform;
        /// <summary>
        /// Caches the transform on first access so later reads skip the component lookup.
        /// </summary>
        public Transform CacheTransform { get { return this._cache_transform ?? (this._cache_transform = this.transform); } }

        [SerializeField]
        private UITexture _MitamaIcon;

        [SerializeField]
        private UISprite _LevelUpSprite;

        [SerializeField]
        private UILabel _StateLabel;

        [SerializeField]
        private UILabel _LevelLabel;

        [SerializeField]
        private UISprite _ProficiencyBarSprite;

        [SerializeField]
        private UISprite _ExpBarSprite;

        /// <summary>
        /// Set by Initialize; the growth lookups and the exp and proficiency ranges all come from
        /// it.
        /// </summary>
        private QuestResultScene.SceneParam.Mitama _mitama_data;
        public QuestResultScene.SceneParam.Mitama MitamaData { get { return _mitama_data; } }

        private Master.Serialize.MitamasTable.MitamaGrowth _master_current_level_data;
        private Master.Serialize.MitamasTable.MitamaGrowth MasterCurrentLevelData
        {
            get { return _master_current_level_data; }
            set
            {
                if (_master_current_level_data != value)
                {
                    _master_current_level_data = value;
                    _master_base_level_data = this.MitamaData.MasterMitamaData.FindGrowth(this._master_current_level_data.level - 1);
                }
            }
        }

        private Master.Serialize.MitamasTable.MitamaGrowth _master_base_level_data;
        private Master.Serialize.MitamasTable.MitamaGrowth MasterBaseLevelData
        {
            get { return _master_base_level_data; }
        }

        /// <summary>
        /// Growth rows for the starting level, for the level currently being animated, and for the
        /// level reached at ExpTo.
        /// </summary>
        private Master.Serialize.MitamasTable.MitamaGrowth _orig_level_data;
        private Master.Serialize.MitamasTable.MitamaGrowth _current_level_data;
        private Master.Serialize.MitamasTable.MitamaGrowth _final_level_data;
        /// <summary>
        /// base_exp is the exp threshold of the level being animated and current_exp is the
        /// animated total. limit_exp is where the current level's fill stops: the next level's
        /// threshold, or ExpTo on the final level.
        /// </summary>
        private int base_exp = 0;
        private int current_exp = 0;
        private int limit_exp = 0;

        /// <summary>
        /// base_elapsed_time stamps the start of the current step, so each level fill and the
        /// proficiency phase measure time from their own start.
        /// </summary>
        private float base_elapsed_time;
        private float local_elapsed_time;

        /// <summary>
        /// isCompleted ends the exp phase and isCompleted2 ends the proficiency phase.
        /// </summary>
        private bool isCompleted;
        private bool isCompleted2;

        /// <summary>
        /// Returns false for null data. Example: a level threshold of 100, the next level at 200
        /// and ExpFrom 150 draw the exp bar at (150 - 100) / 100 = 0.5. limit_exp is 200 unless the
        /// start and final levels match, in which case it is ExpTo.
        /// </summary>
        public bool Initialize(QuestResultScene.SceneParam.Mitama mitamaData)
        {
            if (mitamaData == null) { return false; }
            this._mitama_data = mitamaData;

            if (this._MitamaIcon)
            {
                string id = mitamaData.MasterMitamaData.item_id.ToString();

                StartCoroutine(SetIcon(id));
            }
            base_exp = this.MitamaData.ExpFrom;
            this._orig_level_data = this.MitamaData.MasterMitamaData.FindGrowthByExp(this.MitamaData.ExpFrom);
            this._current_level_data = this._orig_level_data;
            this._final_level_data = this.MitamaData.MasterMitamaData.FindGrowthByExp(this.MitamaData.ExpTo);
            base_exp = _current_level_data.exp;
            current_exp = this.MitamaData.ExpFrom;

            // The next level's growth row supplies the threshold that the bar fills toward.
            Master.Serialize.MitamasTable.MitamaGrowth growth = this.MitamaData.MasterMitamaData.FindGrowth(this._current_level_data.level + 1);
            float gainExp = growth.exp - base_exp;
            if (_current_level_data.level == _final_level_data.level)
            {
                limit_exp = this.MitamaData.ExpTo;
            }
            else
            {
                limit_exp = growth.exp;
            }

            this.updateLevel(this._current_level_data.level, (current_exp - base_exp) / gainExp);
            // Proficiency rates are percentages, so 40 becomes a 0.4 bar.
            this.updateProficiency(this.MitamaData.ProficiencyRateFrom / 100.0f);

            // The status label and level-up sprite start hidden; only a level-up in OnProcess
            // shows the sprite again.
            if (this._StateLabel)
            {
                NGUITools.SetActive(this._StateLabel.gameObject, false);
            }

            if (this._MitamaIcon)
            {
                this._MitamaIcon.color = Color.white;
            }

            if (this._LevelUpSprite)
            {
                NGUITools.SetActive(this._LevelUpSprite.gameObject, false);
            }
            isCompleted = false;
            isCompleted2 = false;
            return true;
        }

        /// <summary>
        /// Loads the icon texture from the item/icon bundle and sets it to 220 by 220 once loaded.
        /// Nothing happens if the load operation is null.
        /// </summary>
        public IEnumerator SetIcon(string asset_id)
        {
            AssetBundleLoadAssetOperation itemIconRequest = AssetBundleManager.LoadAssetAsync("item/icon.unity3d", asset_id, typeof(Texture2D));
            if (itemIconRequest != null)
            {
                yield return StartCoroutine(itemIconRequest);
                Texture2D icon = itemIconRequest.GetAsset<Texture2D>();
                this._MitamaIcon.mainTexture = icon;
                this._MitamaIcon.width = 220;
                this._MitamaIcon.height = 220;
            }
        }

        /// <summary>
        /// Returns true only once both phases are done.
        /// </summary>
        public bool OnProcess(float ep)
        {
            if (!isCompleted)
            {
                // _num runs from 0 to 1 over two seconds since base_elapsed_time. On reaching 1
                // the stamp resets to ep, which restarts the ramp.
                local_elapsed_time = ep - base_elapsed_time;
                float _duration = 2.0f;
                float _num = Mathf.Min(local_elapsed_time / _duration, 1.0f);
                if (_num >= 1.0f)
                {
                    _num = 1.0f;
                    this.base_elapsed_time = ep;
                }


                Master.Serialize.MitamasTable.MitamaGrowth growth = this.MitamaData.MasterMitamaData.FindGrowth(this._current_level_data.level + 1);
                float gainExp = growth.exp - base_exp;

                // The step is added to current_exp on every call, so the fill speeds up as _num
                // grows. For example, with gainExp 100 and 0.5 seconds elapsed, _num is 0.25 and
                // 25 exp is added this frame.
                current_exp += Mathf.FloorToInt((gainExp) * _num);
                // When the next threshold equals base_exp there is nothing to fill, so the exp
                // phase is marked finished.
                if (gainExp == 0)
                {
                    isCompleted = true;
                }
                if (current_exp < limit_exp)
                {
                    this.updateLevel(this._current_level_data.level, (current_exp - base_exp) / gainExp);
                }
                else
                {
                    // Reaching limit_exp restarts the timer, so the next level or the proficiency
                    // phase ramps from zero.
                    this.base_elapsed_time = ep;
                    if (_current_level_data.level < _final_level_data.level)
                    {
                        // Shows a full bar with the level-up effect, then moves to the next growth
                        // row and resets base_exp, current_exp and limit_exp for that level.
                        updateLevel(_current_level_data.level, 1.0f, true);

                        AudioManager.Instance.playSE("se21_specialskill_invocation");
                        this._current_level_data = this.MitamaData.MasterMitamaData.FindGrowth(this._current_level_data.level + 1);
                        base_exp = _current_level_data.exp;
                        this.current_exp = base_exp;
                        if (_current_level_data.level == _final_level_data.level)
                        {
                            limit_exp = this.MitamaData.ExpTo;
                        }
                        else
                        {
                            this.limit_exp = this.MitamaData.MasterMitamaData.FindGrowth(this._current_level_data.level + 1).exp;
                        }
                    }
                    else
                    {
                        // On the final level the bar stops at ExpTo's share of the level. For
                        // example, threshold 300, next 400 and ExpTo 350 give 0.5.
                        updateLevel(_current_level_data.level,(limit_exp - base_exp) / gainExp);
                        isCompleted = true;
                        this.base_elapsed_time = ep;
                    }
                }
            }
            else if (!isCompleted2)
            {
                // Linear over one second: with From 40, To 70 and 0.5 seconds elapsed, prf is 55
                // and the bar shows 0.55.
                local_elapsed_time = ep - base_elapsed_time;
                float _duration = 1.0f;
                float _num = Mathf.Min(local_elapsed_time / _duration, 1.0f);
                if (_num >= 1.0f)
                {
                    _num = 1.0f;
                    isCompleted2 = true;
                }

                float prf_min = this.MitamaData.ProficiencyRateFrom;
                float prf_max = this.MitamaData.ProficiencyRateTo;


                var prf = prf_min + (prf_max - prf_min) * _num;
                this.updateProficiency(prf / 100.0f);       
            }

            return this.isCompleted && this.isCompleted2;
        }

        /// <summary>
        /// Writes the level text and sets the exp bar width to the rate, capped at 1, times the
        /// atlas sprite width. For example, 0.5 on a 200 pixel sprite gives 100. With isLvUp it
        /// also shows and punches the level-up sprite.
        /// </summary>
        private void updateLevel(int level, float exp_duration, bool isLvUp = false)
        {
            if (null != this._LevelLabel)
            {
                this._LevelLabel.text = TextHelper.createMitamaLevelString(level);
            }

            if (this._ExpBarSprite)
            {
                UISpriteData spriteData = this._ExpBarSprite.GetAtlasSprite();
                this._ExpBarSprite.width = Mathf.FloorToInt(Mathf.Min(exp_duration, 1.0f) * spriteData.width);
            }

            if(isLvUp && this._LevelUpSprite)
            {
                NGUITools.SetActive(this._LevelUpSprite.gameObject, true);
                // DOComplete finishes any running tween on the transform first, so back-to-back
                // level-ups restart the punch from the resting scale instead of stacking.
                this._LevelUpSprite.cachedTransform.DOComplete();
                this._LevelUpSprite.cachedTransform.DOPunchScale(Vector3.one*0.2f, 0.2f, 10, 1);
            }
        }

        /// <summary>
        /// Applies the same capped width rule as the exp bar to the proficiency bar.
        /// </summary>
        private void updateProficiency(float prf_duration)
        {
            if (this._ProficiencyBarSprite)
            {
                UISpriteData spriteData = this._ProficiencyBarSprite.GetAtlasSprite();
                this._ProficiencyBarSprite.width = Mathf.FloorToInt(Mathf.Min(prf_duration, 1.0f) * spriteData.width);
            }
        }
    }
}
