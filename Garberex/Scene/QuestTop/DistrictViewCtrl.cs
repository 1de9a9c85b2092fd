/*
 * Sets up one numbered district marker on the quest area map. It has a number sprite, a name
 * button whose sprite shows whether the district can be selected, and a label that hides the name
 * of locked districts. Clicks on the button go out through OnSelectDistrict with this view, and
 * the owner reads DistrictData to decide what to do.
 */
using UnityEngine; 
using Garberex.Utility;
using Garberex.Connection.Model.Common;
using Garberex.Utility.NotEditor;

namespace Garberex.Scene.QuestTop
{
    [RequireComponent(typeof(UIWidget))]
    public class DistrictViewCtrl : MonoBehaviour 
    {
        [SerializeField]
        private UISprite _SymbolSprite;
        [SerializeField]
        private UIButton _SymbolButton;
        [SerializeField] 
        private UILabel _SymbolLabel;

        private Transform _cache_transform;
        private UIWidget _cache_widget;
        private QuestDistrict _district_data;
        
        /// <summary>
        /// Starts as an empty handler so invoking it is valid before anyone subscribes; owners add
        /// their handler with +=.
        /// </summary>
        public System.Action<DistrictViewCtrl> OnSelectDistrict = (DistrictViewCtrl a)=>{};
        public Transform CacheTransform
        {
            get
            {
                return this._cache_transform ?? ( this._cache_transform = transform );
            }
        }
        public UIWidget CacheWidget
        {
            get
            {
                // Looks up the UIWidget on first access and keeps it; the RequireComponent
                // attribute on the class asks Unity to keep one on the same object.
                return this._cache_widget ?? ( this._cache_widget = GetComponent<UIWidget>() );
            }
        }
        public UISprite SymbolSprite
        {
            get
            {
                return this._SymbolSprite;
            }
        }
        public UIButton SymbolButton
        {
            get
            {
                return this._SymbolButton;
            }
        }
        public QuestDistrict DistrictData
        {
            get
            {
                return this._district_data;
            }
        }
        
        /// <summary>
        /// index is zero-based, so index 0 shows sprite "number_1". districtData is stored first
        /// because the button and label read it back through DistrictData. The method always
        /// returns true.
        /// </summary>
        public bool OnInitialize(int index, QuestDistrict districtData )
        {
            this._district_data = districtData;
            if (this._SymbolSprite)
            {
                this._SymbolSprite.spriteName = "number_" + (index + 1);
                this._SymbolSprite.MakePixelPerfect();
            }
            if (this._SymbolButton)
            {
                // All four button states get the same sprite, so hover and press do not change the
                // look; only isEnableSelect picks between the active and inactive name sprite.
                string spriteNme = DistrictData.isEnableSelect ?"district_name" : "district_name_inactive";
                this._SymbolButton.normalSprite = spriteNme;
                this._SymbolButton.hoverSprite = spriteNme;
                this._SymbolButton.pressedSprite = spriteNme;
                this._SymbolButton.disabledSprite = spriteNme;

                // The handler passes this view itself, so the listener reads the district from
                // DistrictData at click time.
                EventDelegate.Add(this._SymbolButton.onClick, () =>
                {
                    this.OnSelectDistrict(this);
                });
            }
            if (this._SymbolLabel)
            {
                // Locked districts show a fixed run of question marks instead of their name.
                this._SymbolLabel.text = this.DistrictData.isEnableSelect ? this.DistrictData.name : "?????";
            }
            return true;
        }
    }
}
