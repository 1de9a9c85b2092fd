/*
 * Popup for raising the mitama box limit by spending magatama. The caller sets displayType, and
 * for CONFIRM also isMagatamaEnough, then calls SetIncreaseMaxDialog, which activates the child
 * object for that stage and fills its labels from GameDataManager's User and
 * mitamaIncreaseMaxInfo. The stages are confirm, final check, complete, not enough and limit.
 */
using Garberex;
using Garberex.Textures;
using Garberex.UI;
using Garberex.Const;
using Garberex.Connection.Model.Common;
using UnityEngine;
using Garberex.Utility;

namespace Garberex.Scene.MitamaLab {
    public class IncreaseMaxDialog : CommonPopWindowBase {
        [SerializeField]
        GameObject _detailType_1;   // 確定前
        [SerializeField]
        UILabel _type_1_Label;

        /// <summary>
        /// The three OK and move buttons are public, unlike the serialized labels, so code outside
        /// this class can reach them.
        /// </summary>
        public UIButton _confirmOk;

        [SerializeField]
        GameObject _detailType_2;   // 最終確認
        [SerializeField]
        UILabel _beforeHave;
        [SerializeField]
        UILabel _afterHave;
        [SerializeField]
        UILabel _useMagatama;
        [SerializeField]
        UILabel _beforeMagatama;
        [SerializeField]
        UILabel _afterMagatama;
        public UIButton _finalOk;

        [SerializeField]
        GameObject _detailType_3;   // 完了
        [SerializeField]
        UILabel _commitHave;

        [SerializeField]
        GameObject _detailType_4;   // 不足
        public UIButton _moveMitamaLab;

        [SerializeField]
        GameObject _detailType_5;   // 解放済み

        private bool _isMagatamaEnough = true;

        //パブリック変数

        //ウィンドウタイプ
        public ConstMitamaLab.IncreaseMaxDialogType displayType;

        //消費勾玉が足りているか
        public bool isMagatamaEnough {
            get { return _isMagatamaEnough; }
            set { _isMagatamaEnough = value; }
        }


        /// <summary>
        /// Only the object for the chosen stage is activated; the objects for other stages are left
        /// as they were.
        /// </summary>
        public void SetIncreaseMaxDialog() {
            switch (displayType) {
                case ConstMitamaLab.IncreaseMaxDialogType.CONFIRM:
                    _detailType_1.SetActive(true);
                    _type_1_Label.text = string.Format("勾玉を{0}個消費して\nみたまの所持上限を\n解放しますか？", SingletonMonoBehaviourAuto<GameDataManager>.Instance.mitamaIncreaseMaxInfo.magatama_price);
                    // The OK button follows isMagatamaEnough, so that flag must be set before this
                    // call or the default true is used.
                    _confirmOk.isEnabled = _isMagatamaEnough;
                    break;
                case ConstMitamaLab.IncreaseMaxDialogType.FINAL:
                    _detailType_2.SetActive(true);
                    _beforeHave.text = string.Format("{0}", SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.max_mitama_box);
                    // Shows the box limit before and after: with max_mitama_box 100 and
                    // increase_unit 10, the labels read "100" and "110".
                    _afterHave.text = string.Format("{0}", SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.max_mitama_box + SingletonMonoBehaviourAuto<GameDataManager>.Instance.mitamaIncreaseMaxInfo.increase_unit);
                    _useMagatama.text = string.Format("消費勾玉：{0}個", SingletonMonoBehaviourAuto<GameDataManager>.Instance.mitamaIncreaseMaxInfo.magatama_price);
                    // "{0:#,0}" adds group separators: 12345 magatama shows as "12,345" (separator
                    // by culture), and after paying 500 as "11,845".
                    _beforeMagatama.text = string.Format("{0:#,0}", SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama);
                    _afterMagatama.text = string.Format("{0:#,0}", SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.Magatama - SingletonMonoBehaviourAuto<GameDataManager>.Instance.mitamaIncreaseMaxInfo.magatama_price);
                    break;
                case ConstMitamaLab.IncreaseMaxDialogType.COMPLETE:
                    _detailType_3.SetActive(true);
                    // Reads max_mitama_box as it is now, so the user data must already hold the
                    // raised limit when the COMPLETE stage is shown.
                    _commitHave.text = string.Format("{0}", SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.max_mitama_box);
                    break;
                case ConstMitamaLab.IncreaseMaxDialogType.NOT_ENOUGH:
                    _detailType_4.SetActive(true);
                    break;
                case ConstMitamaLab.IncreaseMaxDialogType.LIMIT:
                    _detailType_5.SetActive(true);
                    break;
                default:
                    break;
            }
        }

        public void OnCloseButton() {
            // Closing goes through the CommonPopWindowBase onClose.
            onClose();
        }
    }



}
