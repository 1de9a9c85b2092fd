/*
 * Drives one selectable icon cell in the mitama lab screens. A caller fills in the data properties
 * plus matType and labType, then calls SetMitamaItemInfo, which picks the icon texture, the level
 * label and the long-press handler from those two enums. Later calls toggle the cell's overlays:
 * SetMitamaItemState marks selection, the two SetEnableMitamaItem overloads mask the cell and
 * disable its UIButton, and ReleaseMaskMitamaItem undoes those masks. A separate quantity picker
 * (OpenNumberSelection, OnClickPlus, OnClickMinus, CloseNumberSelection) keeps a material count in
 * materialNum, capped by the owned item count and selectNumMax. Long presses are forwarded to one
 * registered callback, with this cell as the argument.
 */
namespace Garberex.Scene.MitamaLab
{
    using UnityEngine;
    using Garberex.Const;
    using Garberex.UI;
    using Garberex.Utility;
    using Garberex.Helper;
    using Garberex.Scene.MitamaLab;
    using Garberex.Textures;
    using Garberex.Utility.NotEditor;
    using Connection.Model.Common;
    using Debug = Garberex.Utility.NotEditor.Debug;

    public class MitamaItem : MonoBehaviour
    {
        /// <summary>
        /// ユーザーミタマ情報
        /// </summary>
        public UserMitama mitamaInfo { get; set; }
        /// <summary>
        /// ユーザーアイテム情報
        /// </summary>
        public UserItem itemInfo { get; set; }

        /// <summary>
        /// 図鑑ミタマ情報
        /// </summary>
        public BookMitama bookMitamaInfo { get; set; }

        /// <summary>
        /// 図鑑アイテム情報
        /// </summary>
        public BookItem bookItemInfo { get; set; }

        /// <summary>
        /// mitama_Labの機能ID
        /// </summary>
        public ConstMitamaLab.MaterialType matType;

        /// <summary>
        /// 機能タイプ
        /// </summary>
        /// <value>The LAB type.</value>
        public ConstMitamaLab.LabFunctionType labType;

        /// <summary>
        /// Single callback slot set by SetMitamaItemCallbackEvent. A new registration replaces the
        /// previous one, and OnLongTapMitamaItem does nothing while this is null.
        /// </summary>
        private MitamaItemDelegate CallOnLongTapMitamaItem;

        [SerializeField]
        private UITexture itemIconTex;
        [SerializeField]
        private GameObject selectMask;
        [SerializeField]
        private UILabel selectNum;
        [SerializeField]
        private GameObject frame;
        [SerializeField]
        private UILabel levelText;
        [SerializeField]
        private GameObject mask;
        [SerializeField]
        private UILabel maskLabel;
        [SerializeField]
        private UISprite stateSprite;
        [SerializeField]
        private GameObject unexplored;
        [SerializeField]
        private GameObject numberSelection;

        /// <summary>
        /// 選択した番号 -1は選択していない。
        /// </summary>
        private int _selectedNum = -1;

        /// <summary>
        /// Plain accessor over _selectedNum. SetMitamaItemState and the bool overload of
        /// SetEnableMitamaItem write the field directly, without going through this property.
        /// </summary>
        public int selectedNum
        {
            get
            {
                return _selectedNum;
            }

            set
            {
                _selectedNum = value;
            }
        }

        /// <summary>
        /// 素材選択最大数
        /// </summary>
        private int selectNumMax = 9;

        /// <summary>
        /// 素材選択数
        /// </summary>
        private int _materialNum = 1;

        /// <summary>
        /// Count chosen in the quantity picker. OpenNumberSelection resets it to 1, and OnClickPlus
        /// and OnClickMinus keep it between 1 and the smaller of selectNumMax and
        /// itemInfo.item.num. This setter itself applies no bounds.
        /// </summary>
        public int materialNum
        {
            get
            {
                return _materialNum;
            }

            set
            {
                _materialNum = value;
            }
        }

        /// <summary>
        /// 進化合体で使用するものか？
        /// </summary>
        public bool isFinisherItem
        {
            // True when the item's union data carries a mitama_skill. It reads itemInfo.item.union
            // directly, so itemInfo must be set before this is used.
            get
            {
                return itemInfo.item.union.mitama_skill == null ? false : true;
            }
        }

        /// <summary>
        /// The listener added in SetMitamaItemInfo looks up this delegate only at press time, so
        /// registering before or after SetMitamaItemInfo both work.
        /// </summary>
        public void SetMitamaItemCallbackEvent(MitamaItemDelegate callback)
        {
            CallOnLongTapMitamaItem = callback;
        }

        /// <summary>
        /// Sets the display info of the mitama item.
        /// </summary>
        public void SetMitamaItemInfo()
        {
            // Assumes a LongPressEventTrigger on the same GameObject. For the PARTY, UNION, EVOL,
            // LIST and BOOK lab types, each call adds one more listener to it.
            LongPressEventTrigger longPress = GetComponent<LongPressEventTrigger>();

            // Any other labType falls to default and leaves the cell untouched: no listener, no
            // texture and no label.
            switch (labType)
            {
                case ConstMitamaLab.LabFunctionType.PARTY:
                case ConstMitamaLab.LabFunctionType.UNION:
                case ConstMitamaLab.LabFunctionType.EVOL:
                case ConstMitamaLab.LabFunctionType.LIST:
                    longPress.onLongPress.AddListener(new UnityEngine.Events.UnityAction(this.OnLongTapMitamaItem));

                    switch (matType)
                    {
                        case ConstMitamaLab.MaterialType.MITAMA:
                            // For an owned mitama, the icon comes from the mitama's item_id and
                            // the label shows its current level. A null mitamaInfo leaves the cell
                            // as it was.
                            if (mitamaInfo != null)
                            {
                                // If no TextureManager instance exists, the icon and its 153 by
                                // 153 size are skipped, but the level label below is still shown.
                                if (TextureManager.Instance)
                                {
                                    itemIconTex.mainTexture = TextureManager.Instance.getItmeIconTexture(mitamaInfo.mitama.item_id.ToString());
                                    itemIconTex.width = 153;
                                    itemIconTex.height = 153;
                                }

                                NGUITools.SetActive(levelText.gameObject, true);
                                levelText.text = TextHelper.createMitamaLevelString(mitamaInfo.level);
                            }

                            break;
                        case ConstMitamaLab.MaterialType.UNION:
                        case ConstMitamaLab.MaterialType.EVOL:
                            // Items show their asset_id icon, and the level label is hidden for
                            // item cells. A null itemInfo leaves the cell as it was.
                            if (itemInfo != null)
                            {
                                itemIconTex.mainTexture = TextureManager.Instance.getItmeIconTexture(itemInfo.item.asset_id.ToString());
                                itemIconTex.width = 153;
                                itemIconTex.height = 153;

                                NGUITools.SetActive(levelText.gameObject, false);
                            }

                            break;
                    }

                    break;
                // Book entries use catalogue data instead of owned data. The discovery state
                // drives the icon tint and the overlay, and a mitama shows its max_level rather
                // than a current level.
                case ConstMitamaLab.LabFunctionType.BOOK:
                    longPress.onLongPress.AddListener(new UnityEngine.Events.UnityAction(this.OnLongTapMitamaItem));
                    switch (matType)
                    {
                        case ConstMitamaLab.MaterialType.MITAMA:
                            if (bookMitamaInfo != null)
                            {
                                itemIconTex.mainTexture = TextureManager.Instance.getItmeIconTexture(bookMitamaInfo.mitama.item_id.ToString());
                                itemIconTex.width = 153;
                                itemIconTex.height = 153;
                                this.SetDiscoveryState(bookMitamaInfo.status);
                                NGUITools.SetActive(this.levelText.gameObject, true);
                                this.levelText.text = TextHelper.createMitamaLevelString(bookMitamaInfo.mitama.max_level);
                            }

                            break;

                        case ConstMitamaLab.MaterialType.UNION:
                        case ConstMitamaLab.MaterialType.EVOL:
                            if (bookItemInfo != null)
                            {
                                this.itemIconTex.mainTexture = TextureManager.Instance.getItmeIconTexture(bookItemInfo.item.asset_id.ToString());
                                this.itemIconTex.width = 153;
                                this.itemIconTex.height = 153;

                                this.SetDiscoveryState(bookItemInfo.status);
                                NGUITools.SetActive(this.levelText.gameObject, false);
                            }

                            break;
                    }

                    break;
                default:
                    break;
            }
        }

        public void OnClickMitamaItem()
        {
        }

        /// <summary>
        /// クリック用コールバック登録
        /// </summary>
        public delegate void MitamaItemDelegate(MitamaItem value);

        /// <summary>
        /// 長押し時のコールバック呼び出し
        /// </summary>
        public void OnLongTapMitamaItem()
        {
            if (CallOnLongTapMitamaItem != null)
            {
                CallOnLongTapMitamaItem.Invoke(this);
            }
        }

        /// <summary>
        /// Sets the state of the mitama item.
        /// </summary>
        /// <param name="state">If set to <c>true</c> state.</param>
        /// <param name="number">Number.</param>
        public void SetMitamaItemState(bool state, int number = -1)
        {
            Debug.Log("state >" + state + "number >" + number);
            // Only the visual differs by labType: LIST cells use selectMask with the number
            // written into selectNum, and other types use frame. In every branch _selectedNum
            // takes the passed number, so deselecting with the default -1 marks the cell as not
            // selected. For example, SetMitamaItemState(true, 3) on a LIST cell shows 3 and stores
            // 3, and SetMitamaItemState(false) stores -1.
            if (state)
            {
                switch (labType)
                {
                    case ConstMitamaLab.LabFunctionType.LIST:
                        {
                            selectMask.SetActive(true);
                            selectNum.text = number.ToString();
                            _selectedNum = number;
                        }

                        break;
                    default:
                        {
                            frame.SetActive(true);
                            _selectedNum = number;
                        }

                        break;
                }
            }
            else
            {
                switch (labType)
                {
                    case ConstMitamaLab.LabFunctionType.LIST:
                        {
                            // Only selectMask is hidden; the selectNum text is not cleared here.
                            selectMask.SetActive(false);
                            _selectedNum = number;
                        }

                        break;
                    default:
                        {
                            frame.SetActive(false);
                            _selectedNum = number;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Sets the enable mitama item.
        /// </summary>
        /// <param name="isSelectFrame">If set to <c>true</c> is mask frame.</param>
        public void SetEnableMitamaItem(bool isSelectFrame = true)
        {
            // Both branches disable the UIButton so taps stop. True shows selectMask with an empty
            // number and clears the selection to -1. False shows the plain mask and keeps
            // _selectedNum as it is.
            if (isSelectFrame)
            {
                selectMask.SetActive(true);
                selectNum.text = string.Empty;
                _selectedNum = -1;

                UIButton button = GetComponent<UIButton>();
                button.enabled = false;
            }
            else
            {
                mask.SetActive(true);

                UIButton button = GetComponent<UIButton>();
                button.enabled = false;
            }
        }

        /// <summary>
        /// 不可能状態にするメソッド。
        /// </summary>
        /// <param name="stateType">State type.</param>
        public void SetEnableMitamaItem(ConstMitamaLab.MitamaItemState stateType, string msgtext = "")
        {
            // A non-empty message wins: it is shown on the mask, and stateType is ignored.
            // Otherwise a state icon is shown, and a stateType not listed in the switch keeps
            // whatever spriteName the sprite already had.
            if (!string.IsNullOrEmpty(msgtext))
            {
                mask.SetActive(true);
                maskLabel.text = msgtext;
            }
            else
            {
                NGUITools.SetActive(stateSprite.gameObject, true);
                switch (stateType)
                {
                    case ConstMitamaLab.MitamaItemState.Organization:
                        stateSprite.spriteName = "icon_party";
                        break;
                    case ConstMitamaLab.MitamaItemState.expedition:
                        stateSprite.spriteName = "icon_ensei";
                        break;
                    case ConstMitamaLab.MitamaItemState.notEvolution:
                        stateSprite.spriteName = "not_skinka";
                        break;
                    case ConstMitamaLab.MitamaItemState.notLevle:
                        stateSprite.spriteName = "not_jukuren";
                        break;
                }
            }

            // The button is disabled in every path. ReleaseMaskMitamaItem is what enables it
            // again.
            UIButton button = GetComponent<UIButton>();
            button.enabled = false;
        }

        /// <summary>
        /// すべてのマスクを解除する
        /// </summary>
        public void ReleaseMaskMitamaItem()
        {
            // Clears the overlays set by both SetEnableMitamaItem overloads and enables the button
            // again. The frame and the number picker are not touched here.
            selectMask.SetActive(false);
            mask.SetActive(false);
            NGUITools.SetActive(stateSprite.gameObject, false);

            UIButton button = GetComponent<UIButton>();
            button.enabled = true;
        }

        /// <summary>
        /// ItemIconから図鑑上の発見状態を設定する。
        /// </summary>
        /// <param name="state"></param>
        public void SetDiscoveryState(int state)
        {
            // 0 shows the unexplored overlay and keeps the current tint. 1 tints the icon gray,
            // and 2 restores white; both hide the overlay. Any other value changes nothing.
            switch (state)
            {
                case 0:
                    this.unexplored.SetActive(true);
                    break;
                case 1:
                    this.itemIconTex.color = Color.gray;
                    this.unexplored.SetActive(false);
                    break;
                case 2:
                    this.itemIconTex.color = Color.white;
                    this.unexplored.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Inactive frame
        /// </summary>
        public void ReleaseFrame()
        {
            // Also closes the quantity picker, which hides the mask that the picker uses for its
            // count label.
            frame.gameObject.SetActive(false);
            CloseNumberSelection();
        }
            
        public void OpenNumberSelection()
        {
            // Each opening restarts the count at 1. It reuses mask and maskLabel to show the
            // count, so it shares those objects with the message mask of SetEnableMitamaItem.
            _materialNum = 1;
            mask.SetActive(true);
            maskLabel.text = string.Format("{0}個選択中", _materialNum);
            numberSelection.SetActive(true);
        }

        public void CloseNumberSelection()
        {
            // Resets the label text but not _materialNum, so the last count stays in materialNum
            // until the next OpenNumberSelection.
            mask.SetActive(false);
            maskLabel.text = "選択中";
            numberSelection.SetActive(false);
        }

        public void OnClickPlus()
        {
            // Increments only while the count is below both the owned quantity and selectNumMax
            // (9). With 5 owned, 4 becomes 5 and then stays 5; with 20 owned, the count stops at
            // 9. itemInfo must be set.
            if (itemInfo.item.num > _materialNum && this.selectNumMax > _materialNum)
            {
                _materialNum++;
            }

            maskLabel.text = string.Format("{0}個選択中", _materialNum);
        }

        public void OnClickMinus()
        {
            // The count never goes below 1. The label is refreshed even when the count did not
            // change.
            if (_materialNum > 1)
            {
                _materialNum--;
            }

            maskLabel.text = string.Format("{0}個選択中", _materialNum);
        }
    }
}
