/*
 * Shows one reward item: it keeps the icon sprite, name label and lock icon linked in the
 * inspector, caches its transform on first access, and restores the icon's tint when unlocked.
 * Initialize only reports whether the item data is present.
 */
using UnityEngine;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Utility;

using Garberex.Const;

namespace Garberex
{
    namespace Scene
    {
        namespace ExpenditionResult
        {
            namespace Reward
            {
                /// <summary>
                /// 報酬アイテムの表示
                /// </summary>
                public sealed class ItemView : MonoBehaviour
                {
                    /// <summary>
                    /// Filled lazily by CacheTransform, so the transform lookup happens at most
                    /// once.
                    /// </summary>
                    private Transform _cache_transform;
                    [SerializeField]
                    private UISprite _IconSprite;
                    [SerializeField]
                    private UILabel _NameLabel;
                    [SerializeField]
                    private UISprite _LockIconSprite;

                    public Transform CacheTransform
                    {
                        get
                        {
                            // On first access the field is null, so the assignment runs and its
                            // value is returned. Later calls return the stored value.
                            return this._cache_transform ?? (this._cache_transform = this.transform);
                        }
                    }

                    public bool Initialize(Item itemData, bool unlock)
                    {
                        // A null item gives false. Any non-null item gives true.
                        if (itemData == null)
                        {
                            return false;
                        }
                        return true;
                    }

                    public void Unlock()
                    {
                        // Unity's bool conversion also skips a sprite that has been destroyed.
                        if (this._IconSprite)
                        {
                            // White applies no tint, so the icon's own colours show.
                            this._IconSprite.color = Color.white;
                        }
                    }
                }
            }
        }
    }
}
