/*
 * Shows a confirmation before an asset download. Open fills two labels, using their current text
 * as format strings, with sizes in MiB. It wires the submit button to report true and the cancel
 * button to report false through OnSelect, then plays the open tween of the required DialogAction.
 * Close plays the close tween that also destroys the dialog.
 */
using UnityEngine;
using Garberex.Tween;
using System;

namespace Garberex.Scene.Title
{
    /// <summary>
    /// ダウンロードのダイアログ
    /// </summary>
    [RequireComponent(typeof(DialogAction))]
    public class AssetDownloadDialog : MonoBehaviour
    {
        /// <summary>
        /// ダウンロード情報を記したラベル
        /// </summary>
        [SerializeField]
        private UILabel _DownloadInfoLabel;

        /// <summary>
        /// ストレージ情報を記したラベル
        /// </summary>
        [SerializeField]
        private UILabel _FreeSpaceInfoLabel;

        /// <summary>
        /// 実行ボタン
        /// </summary>
        [SerializeField]
        private UIButton _SubmitButton;

        /// <summary>
        /// キャンセルボタン
        /// </summary>
        [SerializeField]
        private UIButton _CancelButton;

        /// <summary>
        /// 選択時のコールバック
        /// </summary>
        public System.Action<bool> OnSelect = delegate(bool result){ };

        /// <summary>
        /// ダイアログ操作クラスのキャッシュ
        /// </summary>
        DialogAction _cache_dialog_action;

        /// <summary>
        /// ダイアログ操作クラスのキャッシュ
        /// </summary>
        public DialogAction CacheDialogAction
        {
            // Looks up DialogAction on first access and reuses it afterwards.
            get { return _cache_dialog_action = _cache_dialog_action ?? GetComponent<DialogAction>(); }
        }

        /// <summary>
        /// 開く
        /// </summary>
        public void Open(long downloadSize, long freeSpaceSize)
        {
            if (_DownloadInfoLabel)
            {
                // 最小 0.1MB として表示する
                float megaBytes = (downloadSize / (float)(2 << 19));
                // 2 << 19 is 1048576 bytes; 52428 bytes gives 0.05 and is shown as 0.1, while
                // 5242880 bytes gives 5.0.
                if (megaBytes < 0.1f) megaBytes = 0.1f;
                // The label's own text is the format; after this it holds the result, so a later
                // Open has no placeholder left to fill.
                _DownloadInfoLabel.text = string.Format(_DownloadInfoLabel.text, megaBytes);
            }
            if (_FreeSpaceInfoLabel)
            {
                _FreeSpaceInfoLabel.text = string.Format(_FreeSpaceInfoLabel.text, (freeSpaceSize / (float)(2 << 19)));
            }

            if (_SubmitButton)
            {
                // EventDelegate.Add appends a handler, so each call to Open adds another one.
                // OnSelect starts as an empty delegate, so a click with no subscriber does
                // nothing.
                EventDelegate.Add(_SubmitButton.onClick, () =>
                {
                    OnSelect(true);
                });
            }
            if (_CancelButton)
            {
                EventDelegate.Add(_CancelButton.onClick, () =>
                {
                    OnSelect(false);
                });
            }

            if (CacheDialogAction)
            {
                CacheDialogAction.OpenTween();
            }
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        public void Close()
        {
            if (CacheDialogAction)
            {
                CacheDialogAction.CloseTweenWithDestroy();
            }
        }
    }
}
