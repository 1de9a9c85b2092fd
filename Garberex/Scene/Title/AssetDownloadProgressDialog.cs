/*
 * Shows download progress. Open plays the open tween, stores the total size and saves the label's
 * text as the progress format. It then clears the label and zeroes the bar. UpdateProgress fills
 * the label with the remaining kilobytes and moves the bar. Open must come first, because the
 * format and the size are only set there.
 */
using UnityEngine;
using Garberex.Tween;

namespace Garberex.Scene.Title
{
    /// <summary>
    /// ダウンロードの進捗状況のダイアログ
    /// </summary>
    [RequireComponent(typeof(DialogAction))]
	public class AssetDownloadProgressDialog : MonoBehaviour
    {
        /// <summary>
        /// ダウンロード情報を記したラベル
        /// </summary>
        [SerializeField]
        private UILabel _DownloadInfoLabel;

        /// <summary>
        /// プログレスバー
        /// </summary>
        [SerializeField]
        private UIProgressBar _ProgressBar;
        

        /// <summary>
        /// プログレス文字列
        /// </summary>
        string progressTextFormat;

        /// <summary>
        /// ダウンロードのトータルサイズ
        /// </summary>
        long downloadSize;

        /// <summary>
        /// ダイアログ操作クラスのキャッシュ
        /// </summary>
        DialogAction _cache_dialog_action;

        /// <summary>
        /// ダイアログ操作クラスのキャッシュ
        /// </summary>
        public DialogAction CacheDialogAction
        {
            get { return _cache_dialog_action = _cache_dialog_action ?? GetComponent<DialogAction>(); }
        }

        /// <summary>
        /// 開く
        /// </summary>
        public void Open(long downloadSize)
        {
            if (CacheDialogAction)
            {
                CacheDialogAction.OpenTween();
            }

            this.downloadSize = downloadSize;
            // The label's text becomes the format here, so it must contain a placeholder for the
            // remaining size.
            progressTextFormat = _DownloadInfoLabel.text;
            _DownloadInfoLabel.text = string.Empty;

            _ProgressBar.value = 0;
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

        /// <summary>
        /// 進捗を更新
        /// </summary>
        /// <param name="ratio"></param>
        public void UpdateProgress(float ratio)
        {
            if (_DownloadInfoLabel)
            {
                // downloadSize >> 10 turns bytes into whole KiB before scaling by the remaining
                // fraction: 2048000 bytes is 2000, and at ratio 0.25 the label shows 1500.
                _DownloadInfoLabel.text = string.Format(progressTextFormat, (downloadSize >> 10) * (1 - ratio));
            }

            if (_ProgressBar)
            {
                _ProgressBar.value = ratio;
            }
        }
    }
}
