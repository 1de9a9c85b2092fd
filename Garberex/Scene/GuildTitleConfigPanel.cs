/*
 * Sets up the guild title choice buttons under the child UIGrid. Each button is renamed by its
 * index and labelled from buttonLabel, and a click forwards that index to GuildScene. Whenever the
 * panel is shown, only the button whose index matches GuildScene's current title type is disabled.
 */
using Garberex.Connection.Model.Common;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garberex.Connection;

namespace Garberex.Scene
{
	// ギルド称号設定パネル
	public class GuildTitleConfigPanel : MonoBehaviour
	{
        // ボタンのラベル
		[SerializeField]
		public List<string> buttonLabel;

		// Use this for initialization
		void Start()
		{
			// variable
			var flexRoot  = this.GetComponentInChildren<UIGrid>();
			var buttons = flexRoot.GetComponentsInChildren<UIButton>();

            foreach (var v in buttons.Select((val, idx) => new { val, idx }))
			{
				var item = v.val;

				item.name = "Button" + v.idx;

				// Add On Click Callback
				var newDelegate = new EventDelegate(this, "onClickButton");
				// Binds the index to onClickButton's int parameter, so clicking the third button
				// sends 2.
				newDelegate.parameters[0].value = v.idx;
				item.onClick.Add(newDelegate);

				UILabel label = item.GetComponentInChildren<UILabel>();
				// buttonLabel needs at least as many entries as there are buttons.
				label.text = buttonLabel[v.idx];
				label.color = Color.black;
			}
		}

        // 画面表示処理
        public void OnEnable() {
            var flexRoot  = this.GetComponentInChildren<UIGrid>();
            var buttons = flexRoot.GetComponentsInChildren<UIButton>();

            foreach (var v in buttons.Select((val, idx) => new { val, idx }))
            {
                var item = v.val;

                // Button indices follow the same child order as in Start, so the index compared
                // here matches the one sent on click.
                item.isEnabled = !(GuildScene.Instance.CurrentTitleType == v.idx);
            }
        }

        public void OnDisable() {
   
        }

		public void onCloseButton() {
            GuildScene.Instance.onClickCloseButton();
		}

		public void onClickButton(int idx) {
            GuildScene.Instance.onClickTitleButton(idx);
		}
	}

    
}
