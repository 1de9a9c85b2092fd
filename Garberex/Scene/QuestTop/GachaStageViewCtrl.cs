/*
 * Displays one limited-time gacha stage entry. OnInitialize stores the event data, downloads the
 * first gacha's banner from its URL in a coroutine, shows the clear mark from the stage's first
 * quest and writes the remaining-time text once; the text is not refreshed afterwards. Start wires
 * the stage button so a click passes the currently stored QuestGachaData to OnSelect.
 */
using UnityEngine;
using System.Collections;
using System;
using static Garberex.Connection.Model.QuestTop;

namespace Garberex.Scene.QuestTop
{
    public class GachaStageViewCtrl : MonoBehaviour
    {
        #region serialized memebers
        
        [SerializeField, Tooltip("ガチャ画像表示テクスチャ")]
        private UITexture _imageBanner = null;
        [SerializeField, Tooltip("クリア表示スプライト")]
        private UISprite _ClearSprite = null;
        [SerializeField, Tooltip("残り時間ラベル")]
        private UILabel _timeLabel = null;
        [Tooltip("ステージ押下ボタン")]
        public UIButton _stageButton = null;
        
        #endregion serialized memebers
        
        #region public memebers
        
        /// <summary>
        /// クエストガチャ情報
        /// </summary>
        public GachaEvent QuestGachaData;
        /// <summary>
        /// ステージ選択時のイベント
        /// </summary>
        public Action<GachaEvent> OnSelect = (GachaEvent a) => {};
        
        #endregion public memebers
        
        #region MonoBehaviour methods
        
        void Start()
        {
            if (_stageButton)
            {
                EventDelegate.Add(_stageButton.onClick, () => {
                    // Reads QuestGachaData at click time, so a later OnInitialize changes what is
                    // sent.
                    OnSelect(QuestGachaData);
                });
            }
        }
        
        #endregion MonoBehaviuor methods
        
        
        /// <summary>
        /// クエストの状態更新（新たに更新データを作成して渡す）
        /// </summary>
        /// <param name="questData"></param>
        /// <returns></returns>
        public bool OnInitialize(GachaEvent questData)
        {
            QuestGachaData = questData;
            
            // Expects quest_gacha and stage.quests to hold at least one element each; only index 0
            // of each is used.
            StartCoroutine(WebLoadTexture(questData.quest_gacha[0].main_image));
            if (_ClearSprite)
            {
                NGUITools.SetActive(_ClearSprite.gameObject, questData.stage.quests[0].is_cleared);
            }
            ShowRemainingTime();

            return true;
        }
        
        /// <summary>
        /// 残り時間表示
        /// </summary>
        private void ShowRemainingTime()
        {
            // Splits the seconds into whole hours, leftover minutes and leftover seconds; e.g.
            // 5430 gives hour 1, min 30, sec 30, and the label then shows only the hour count.
            int hour = QuestGachaData.eventData.remaining_time / (60*60);
            int min = (QuestGachaData.eventData.remaining_time / 60) % 60;
            int sec = (QuestGachaData.eventData.remaining_time % 60);
            //残り時間ラベル
            if(_timeLabel)
            {
                // Only the largest non-zero unit is shown: 3599 shows 59 minutes, 45 shows 45
                // seconds. Zero or a negative value makes all three parts zero or negative, so the
                // end text is shown.
                if (hour > 0) {
                    _timeLabel.text = String.Format("残り{0}時間",hour);
                } else if (min > 0) {
                    _timeLabel.text = String.Format("残り{0}分",min);
                } else if (sec > 0) {
                    _timeLabel.text = String.Format("残り{0}秒",sec);
                } else {
                    _timeLabel.text = "終了";
                }
            }
        }
        /// <summary>
        /// URLから画像を取得する
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private IEnumerator WebLoadTexture(string url)
        {
            var www = new WWW(url);
            // Yielding the request waits until the download has finished or failed.
            yield return www;
            if (string.IsNullOrEmpty(www.error))
            {
                Texture2D dlImage = www.texture;
                // ダウンロードに成功したら
                if (dlImage != null)
                {
                    _imageBanner.mainTexture = dlImage;
                }
            }
            else
            {
                // On failure the banner keeps whatever texture it already had.
                Garberex.Utility.NotEditor.Debug.LogWarning("download Failure");
            }
        }
    }
}
