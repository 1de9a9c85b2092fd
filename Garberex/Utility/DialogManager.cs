using UnityEngine;

namespace Garberex.Utility
{
	/// <summary>
	/// メッセージと OK ボタンだけの汎用ダイアログ (DialogPanel) を出します
	/// </summary>
	public static class DialogManager
	{
		/// <summary>
		/// DialogPanel のプレハブ (Resources)
		/// </summary>
		const string DIALOG_PREFAB_PATH = "Prefabs/DialogPanel";

		/// <summary>
		/// ダイアログを表示します。OK で okEvent (null 可) を呼んで閉じます
		/// </summary>
		public static void Show(string text, EventDelegate.Callback okEvent)
		{
			GameObject prefab = Resources.Load<GameObject>(DIALOG_PREFAB_PATH);

			// 一番上の UIRoot の下に出す
			UIRoot[] roots = Object.FindObjectsOfType<UIRoot>();
			GameObject dialog = (roots.Length > 0)
				? NGUITools.AddChild(roots[roots.Length - 1].gameObject, prefab)
				: Object.Instantiate(prefab) as GameObject;

			dialog.GetComponent<DialogPanel>().Show(text, okEvent);
		}
	}
}
