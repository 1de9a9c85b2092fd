/*
 * Shows one quest booster: a label with its magatama cost and a selection toggle. The toggle can
 * be picked only when the user holds at least that many magatama. A zero-cost booster starts
 * selected. After OnInitialize, callers read BoostData and SelectToggle.
 */
using UnityEngine; 
using Garberex.Utility;
using Garberex.Connection.Model.Common;

namespace Garberex.Scene.QuestTop
{
    [RequireComponent(typeof(UIWidget))]
    public class BoostViewCtrl : MonoBehaviour 
    {
         
        [SerializeField]
        private UIToggle _SelectToggle;
        [SerializeField] 
        private UILabel _MitamaLabel;
        private Transform _cache_transform;
        public UIToggle SelectToggle
        {
            get
            {
                return this._SelectToggle;
            }
        }
        public Transform CacheTransform
        {
            get
            {
                return this._cache_transform ?? ( this._cache_transform = transform );
            }
        }

        public QuestBoost BoostData { get; private set; }

        /// <summary>
        /// Returns false and leaves the widgets unchanged when boostData is null. Otherwise it
        /// fills the label as "x" plus the cost and returns true.
        /// </summary>
        public virtual bool OnInitialize(QuestBoost boostData )
        {
            this.BoostData = boostData;
            if( this.BoostData == null )
            {
                return false;
            }
            if (this._MitamaLabel)
            {
                this._MitamaLabel.text = string.Format("x{0}", this.BoostData.magatama);
            }
            if (this._SelectToggle)
            {
                // 持ってる勾玉より高いブースターは選択をできない様にしておく
                if( Garberex.Utility.GameDataManager.Instance 
                && Garberex.Utility.GameDataManager.Instance.User!=null 
                && BoostData.magatama <= Garberex.Utility.GameDataManager.Instance.User.Magatama) 
                {
                    // Only a free booster starts selected. For a cost of 3 with 5 held, the toggle
                    // is enabled but starts off.
                    this._SelectToggle.value = (0 == this.BoostData.magatama);
                    this._SelectToggle.enabled = true;
                }
                else
                {
                    // This branch also runs when the game data manager or its user is absent, so
                    // the booster is then treated as unaffordable. Hiding the active sprite keeps
                    // the disabled toggle from looking selected.
                    if( this.SelectToggle.activeSprite )
                    {
                        this.SelectToggle.activeSprite.enabled = false;
                    }
                    
                    this._SelectToggle.enabled = false;
                }
            }
            return true;
        }
    }
}
