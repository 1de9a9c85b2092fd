/*
 * Lets a screen that shows drops hand out its item icon cache.
 */
using Garberex.Assets;

namespace Garberex.UI.DropItem
{
	/// <summary>
	/// ドロップ表示を持つ画面。アイテムアイコンのキャッシュを渡す
	/// </summary>
	public interface IDropViewController
	{
		ItemIconCache CacheItemIcon { get; }
	}
}
