/*
 * Shows one present mail entry. SetPresentItem stores the Mail, names the GameObject after its ID
 * and fills the message with the delivery time, the count and the item icon. A click passes the
 * stored Mail to the home scene to receive it.
 */
using UnityEngine;
using Garberex.Connection.Model.Common;
using Debug = Garberex.Utility.NotEditor.Debug;
using Garberex.Textures;
using Garberex.Utility;
using Garberex.Scene;

/// <summary>
/// アイテムクラス
/// 表示のされる内容はServiceから取得したItemプロパティのインスタンス値を元に表示します。
/// </summary>
public class PresentItem : MonoBehaviour {
	[SerializeField]
	
	private	UILabel presentText;
	[SerializeField]
	private	UILabel numtText;
	[SerializeField]
	private	UITexture iconImage;
	
	/// <summary>
	/// Both modes fill the same fields in the same way.
	/// </summary>
	private enum DisplayMode{
		LIST,
		POP
	}

	[SerializeField]
	private DisplayMode displayMode;

	public Mail _item;
	
	void Start ()
	{
	}

	void Update()
	{
	}

	/// <summary>
	/// インスタンスの収納
	/// </summary>
	/// <param name="present"></param>
	public void SetPresentItem(Mail present)
	{
		_item				= present;
		// A null mail leaves the labels unchanged and only logs a warning, but the null is still
		// stored, so a later click passes null.
		if(_item!=null){
			this.gameObject.name = "present_" + _item.id;
			switch (displayMode) {
			case DisplayMode.LIST:
				Debug.Log("データあり"+_item.delivered_at+" "+_item.item.type);
				// The message is passed as a format argument, so braces in the message text
				// are shown as written.
				presentText.text	= string.Format ("{0}\n配布日時：{1}", _item.message, _item.delivered_at);
				numtText.text		= string.Format ("{0}個", _item.item.num);
				// The icon key is the item ID as plain decimal text, so ID 7 looks up "7".
				iconImage.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture (_item.item.id.ToString ());
				break;
			case DisplayMode.POP:
				presentText.text	= string.Format ("{0}\n配布日時：{1}", _item.message, _item.delivered_at);
				numtText.text		= string.Format ("{0}個", _item.item.num);
				iconImage.mainTexture = SingletonMonoBehaviour<TextureManager>.Instance.getItmeIconTexture (_item.item.id.ToString ());
				break;
			}
		}else{
			Debug.LogWarning("データなし");
		}
	}

	/// <summary>
	/// プレゼントボタンをクリックした際の処理。
	/// </summary>
	public void OnClickPresentItme()
	{
		SceneRoot<HomeScene>.Instance.ClickGetPresentItme(_item);
	}
}
