/*
 * Lays out a quest's dropped items in two drop view controls. OnInitialize puts the first five
 * entries of QuestEndParam.drops into the first control and the rest into the second, hiding the
 * second when it would be empty. It passes itself to each control as the IDropViewController and
 * exposes the scene's item icon cache through CacheItemIcon.
 */
using DG.Tweening;
using Garberex.Helper;
using UnityEngine;
using System.Collections.Generic;
using Garberex.Connection.Model.Common;
using Garberex.Assets;
using Garberex.UI.DropItem;

namespace Garberex.Scene.QuestResult
{
    public sealed class ViewGachaPayItem : AView, IDropViewController
    {
        [SerializeField]
        private DropViewCtrl _ItemSet1;

        [SerializeField]
        private DropViewCtrl _ItemSet2;

        List<Item> drops1;
        List<Item> drops2;

        public ViewGachaPayItem()
        {
        }

        public ItemIconCache CacheItemIcon
        {
            get
            {
                return ParentView.CacheItemIcon;
            }
        }

        public override bool OnInitialize(QuestResultScene parent)
        {
            if (!base.OnInitialize(parent))
            {
                return false;
            }
            drops1 = new List<Item>();
            drops2 = new List<Item>();

            // Example: seven drops put indices 0 to 4 in drops1 and indices 5 and 6 in drops2.
            for (int i = 0; i < ParentView.sceneParam.QuestEndParam.drops.Count; ++i)
            {
                if (i < 5)
                {
                    drops1.Add(ParentView.sceneParam.QuestEndParam.drops[i]);
                }
                else
                {
                    drops2.Add(ParentView.sceneParam.QuestEndParam.drops[i]);
                }
            }
            if (this._ItemSet1)
            {
                this._ItemSet1.Initialize(this, drops1, false);
            }

            if (this._ItemSet2)
            {
                // Hidden rather than initialised with an empty list when five or fewer items
                // dropped.
                if (drops2.Count == 0)
                {
                    _ItemSet2.gameObject.SetActive(false);
                }
                else
                {
                    this._ItemSet2.Initialize(this, drops2, false);
                }
            }
            return true;
        }
    }
}
