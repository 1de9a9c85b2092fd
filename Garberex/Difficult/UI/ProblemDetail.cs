/*
 * Displays one puzzle entry in a list from its Poser and forwards the player's choice of that
 * puzzle to DifficultScene.
 */
using UnityEngine;
using Garberex.Scene;
using Garberex.Connection.Model.Common;

namespace Garberex.Difficult.UI {
    public class ProblemDetail : MonoBehaviour {

        // 「挑戦する」ボタン
        [SerializeField]
        private UIButton selectButton;

        // New!アイコン
        [SerializeField]
        private UISprite newIcon;

        // タイトルラベル
        [SerializeField]
        private UILabel titleLabel;

        // 配信日ラベル
        [SerializeField]
        private UILabel dateLabel;
        
        // 報酬
        [SerializeField]
        private UISprite remuneration;
        
        // 手詰めラベル
        [SerializeField]
        private UILabel movesLabel;


        public Poser poser { get; set; }

        /// <summary>
        /// poser must be assigned before this is called. The method sets the New icon, the title,
        /// the publish date as yyyy/MM/dd and the move count; for example, moves 7 gives "7手詰め".
        /// </summary>
        public void SetProblemInfo()
        {
            NGUITools.SetActive(this.newIcon.gameObject, poser.is_new);

            this.titleLabel.text = poser.title;

            this.dateLabel.text = string.Format("配信日：{0}", poser.PublishedAt().ToString("yyyy/MM/dd"));

            // Reward id 1 shows the koban icon; every other id, including 0, shows the magatama
            // icon.
            switch (poser.reward.id)
            {
                // 1:小判
                case 1:
                    this.remuneration.spriteName = "icon_koban";
                    break;
                // それ以外:勲章
                default:
                    this.remuneration.spriteName = "icon_magatama";
                    break;
            }

            this.movesLabel.text = string.Format("{0}手詰め", poser.moves);
        }

        public void OnSelectProblemButton()
        {
            // Passes this row's Poser to the scene's confirm panel handler.
            SceneRoot<DifficultScene>.Instance.onDifficultProblemConfirmPanelButton(poser);
        }

        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
