/*
 * Fills the sell dialog in one of two layouts, picked by displayType. CONFIRM shows the price,
 * spawns a LIST-mode MitamaItem cell under the grid for each mitama being sold, and shows a
 * caution label when any of them has rank 2 or higher. RESULT moves the price widgets to a second
 * set of positions, hides the close button, and turns the OK button into a close action. Closing
 * goes through the base class's onClose.
 */
namespace Garberex.Scene.MitamaLab
{
    using UnityEngine;
    using Garberex.UI;
    using Garberex.Const;
    using Connection.Model.Common;
    using Garberex.Utility;
    //売却ダイアログ。
    public class MitamaSellDialog : CommonPopWindowBase
    {
        [SerializeField]
        private UIWidget detailType_1;

        [SerializeField]
        private UIGrid _grid;
        [SerializeField]
        private UILabel _cautionLabel;
        [SerializeField]
        private UIWidget detailType_2;

        [SerializeField]
        private UILabel _sellLabel;
        [SerializeField]
        private UISprite _kobanIcon;
        [SerializeField]
        private UILabel _sellPriceLabel;
        [SerializeField]
        GameObject mitamaItemPrefab;
        public UIButton okButton;
        [SerializeField]
        UISprite okButtonSprite;
        public UIButton closeButton;


        /// <summary>
        /// 表示タイプ
        /// </summary>
        public ConstMitamaLab.MitamaSellDialogType displayType;

        /// <summary>
        /// Recomputed on each CONFIRM call. It starts false and becomes true at the first mitama
        /// whose RankToInt is at least 2.
        /// </summary>
        private bool isHiRank = false;

        public void SetMitamaSellDialog(int price, UserMitama[] sellMitamas = null)
        {
            // The price is written in both layouts; only the positions of the price widgets
            // differ.
            this._sellPriceLabel.text = string.Format("{0}", price);
            switch (displayType)
            {
                case ConstMitamaLab.MitamaSellDialogType.CONFIRM:

                    NGUITools.SetActive(detailType_1.gameObject, true);

                    _kobanIcon.transform.localPosition = ConstMitamaLab.mitamaSellKobanPos_1;
                    _sellLabel.transform.localPosition = ConstMitamaLab.mitamaSellLabelPos_1;
                    _sellPriceLabel.transform.localPosition = ConstMitamaLab.mitamaSellPricePos_1;

                    this.isHiRank = false;

                    // sellMitamas must be non-null in this mode. Each cell is named mitama_ plus
                    // the id (for example mitama_42). It uses LIST and MITAMA, so
                    // SetMitamaItemInfo shows the icon and level and adds the long-press listener.
                    for (var i = 0; i < sellMitamas.Length; i++)
                    {
                        GameObject mitamaItem = NGUITools.AddChild(_grid.gameObject, mitamaItemPrefab);
                        mitamaItem.name = string.Format("mitama_{0}", sellMitamas[i].id);
                        MitamaItem item = mitamaItem.GetComponent<MitamaItem>();
                        item.mitamaInfo = sellMitamas[i];
                        item.matType = ConstMitamaLab.MaterialType.MITAMA;
                        item.labType = ConstMitamaLab.LabFunctionType.LIST;
                        item.SetMitamaItemInfo();

                        if(sellMitamas[i].mitama.RankToInt() >= 2)
                        {
                            this.isHiRank = true;
                        }
                    }

                    // Evaluated after the loop, so a single high-rank mitama anywhere in the array
                    // shows the caution label.
                    if (isHiRank)
                    {
                        this._cautionLabel.gameObject.SetActive(true);
                    }
                    else
                    {
                        this._cautionLabel.gameObject.SetActive(false);
                    }

                    break;
                case ConstMitamaLab.MitamaSellDialogType.RESULT:

                    NGUITools.SetActive(detailType_2.gameObject, true);

                    _kobanIcon.transform.localPosition = ConstMitamaLab.mitamaSellKobanPos_2;
                    _sellLabel.transform.localPosition = ConstMitamaLab.mitamaSellLabelPos_2;
                    _sellPriceLabel.transform.localPosition = ConstMitamaLab.mitamaSellPricePos_2;

                    // The layout collapses to a single OK button, moved to mitamaSellOkPos_2,
                    // whose click closes the dialog the same way the close button does.
                    NGUITools.SetActive(closeButton.gameObject, false);
                    okButtonSprite.spriteName = "btn_ok";
                    okButton.transform.localPosition = ConstMitamaLab.mitamaSellOkPos_2;
                    
                    EventDelegate.Add(okButton.onClick, delegate()
                    {
                        OnClickCloseButton();
                    });
                    break;
            }
        }

        public void OnClickCloseButton()
        {
            onClose();
        }
    }
}
