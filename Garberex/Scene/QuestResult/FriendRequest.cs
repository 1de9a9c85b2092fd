/*
 * Shows the quest helper's profile and its leader's stats after a quest, then waits for the player
 * to accept or decline a friend request. OnInitialize reads everything from
 * ParentView.sceneParam.QuestEndParam.helper, fills each assigned label, sets the achievement
 * badge and starts a coroutine that loads the leader's image. The choice arrives through
 * onToggleButton, which writes it to ParentView._ApplyfriendRequest and sets
 * _FriendRequestSelected. OnProcess returns false until that flag is set.
 */
using Garberex.UI;
using System.Collections;
using Garberex.Audio;
using DG.Tweening;
using Garberex.Helper;
using UnityEngine;

namespace Garberex.Scene.QuestResult
{
    public sealed class FriendRequest : AView
    {
        /// <summary>
        /// Receives the rarity sprite from setAchievement and is left unchanged when the helper has
        /// no achievement or an unknown rarity.
        /// </summary>
        [SerializeField]
        private UISprite _Badge;

        /// <summary>
        /// Receives the achievement name wrapped in a rarity colour tag by setAchievement.
        /// </summary>
        [SerializeField]
        private UILabel _Syougou;

        [SerializeField]
        private UILabel _FriendName;

        [SerializeField]
        private UILabel _Level;

        [SerializeField]
        private UILabel _MitamaName;

        [SerializeField]
        private UILabel _Tairyoku;

        [SerializeField]
        private UILabel _Kougeki;

        [SerializeField]
        private UILabel _Subayasa;

        [SerializeField]
        private UILabel _Bougyo;

        [SerializeField]
        private UILabel _Hissatu1;

        [SerializeField]
        private UILabel _Hissatu2;

        [SerializeField]
        private UILabel _Urawaza;

        [SerializeField]
        private UITexture _MitamaImage;

        /// <summary>
        /// Set only by onToggleButton when OK or NG is switched on. OnProcess reports completion
        /// only once it is true, and OnInitialize clears it.
        /// </summary>
        private bool _FriendRequestSelected = false;

        public FriendRequest()
        {
        }

        /// <summary>
        /// Coroutine that loads the helper leader's texture by asset_id from the item/icon bundle
        /// and sizes the widget to 144 by 144. If LoadAssetAsync gives null, the texture is left as
        /// it was.
        /// </summary>
        private IEnumerator setMitamaImage()
        {
            if (this._MitamaImage)
            {
                string asset_id = base.ParentView.sceneParam.QuestEndParam.helper.leader.mitama.mitama.asset_id;

                AssetBundleLoadAssetOperation charaStandRequest = AssetBundleManager.LoadAssetAsync("item/icon.unity3d", asset_id, typeof(Texture2D));
                if (charaStandRequest != null)
                {
                    // Yields until the load operation finishes, so the asset is read only after
                    // loading.
                    yield return StartCoroutine(charaStandRequest);
                    Texture2D tex_chara = charaStandRequest.GetAsset<Texture2D>();
                    this._MitamaImage.mainTexture = tex_chara;
                    this._MitamaImage.width = 144;
                    this._MitamaImage.height = 144;
                }
            }
            // Waits one more frame before the coroutine ends.
            yield return null;
            yield break;
        }

        /// <summary>
        /// Maps achievement.rarity 1 to 5 onto a badge sprite and an NGUI colour-tagged name. For
        /// example, rarity 3 named X becomes "[8770FFFF]X[-]" with badge_silver. A null
        /// achievement, or any other rarity, returns before touching either widget.
        /// </summary>
        private void setAchievement(Garberex.Connection.Model.Common.Achievement achievement)
        {
            if (achievement == null) { return; }

            string _AchievementFrame = string.Empty;
            string _AchievementName = string.Empty;

            switch (achievement.rarity)
            {
                case 1:
                    _AchievementFrame = "badge_blue";
                    _AchievementName = "[49B3FFFF]" + achievement.name + "[-]";
                    break;

                case 2:
                    _AchievementFrame = "badge_bronze";
                    _AchievementName = "[F1E6B4FF]" + achievement.name + "[-]";
                    break;

                case 3:
                    _AchievementFrame = "badge_silver";
                    _AchievementName = "[8770FFFF]" + achievement.name + "[-]";
                    break;

                case 4:
                    _AchievementFrame = "badge_gold";
                    _AchievementName = "[FFE410FF]" + achievement.name + "[-]";
                    break;

                // Rarity 5 reuses the gold name colour and differs from rarity 4 only in its badge
                // sprite.
                case 5:
                    _AchievementFrame = "badge_rainbow";
                    _AchievementName = "[FFE410FF]" + achievement.name + "[-]";
                    break;

                default:
                    // None
                    return;
            }

            if(this._Syougou)
            {
                this._Syougou.text = _AchievementName;
            }
            if(this._Badge)
            {
                this._Badge.spriteName = _AchievementFrame;
                // MakePixelPerfect resizes the sprite to its atlas size, and the 0.5 scale then
                // halves it, so a 64 pixel badge shows at 32.
                this._Badge.MakePixelPerfect();
                this._Badge.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            }
        }

        /// <summary>
        /// Returns false if the base initialisation fails. Otherwise it fills the labels from
        /// QuestEndParam.helper, each only when its widget is assigned, and returns true.
        /// </summary>
        public override bool OnInitialize(QuestResultScene parent)
        {
            if (!base.OnInitialize(parent))
            {
                return false;
            }
            bool result = true;
            // The image loads asynchronously, so it can appear after the labels are already
            // filled.
            base.StartCoroutine(this.setMitamaImage());
            setAchievement(ParentView.sceneParam.QuestEndParam.helper.achievement);

            if (this._FriendName)
            {
                this._FriendName.text = base.ParentView.sceneParam.QuestEndParam.helper.name;
            }
            if (this._Level)
            {
                // Example: level 12 with max_level 60 gives two colour-tagged parts, "Lv.12" and "
                // / Lv.60".
                this._Level.text = string.Format("[F6CB02FF]Lv.{0}[-][FFFFFFFF] / Lv.{1}[-]", base.ParentView.sceneParam.QuestEndParam.helper.leader.mitama.level, base.ParentView.sceneParam.QuestEndParam.helper.leader.mitama.mitama.max_level);
            }

            if (this._MitamaName)
            {
                this._MitamaName.text = base.ParentView.sceneParam.QuestEndParam.helper.leader.mitama.mitama.name;
            }
            if (this._Tairyoku)
            {
                // Each of the four status values is wrapped in a white colour tag.
                this._Tairyoku.text = string.Format("[FFFFFFFF]{0}[-]", base.ParentView.sceneParam.QuestEndParam.helper.leader.mitama.status.hp);
            }
            if (this._Kougeki)
            {
                this._Kougeki.text = string.Format("[FFFFFFFF]{0}[-]", base.ParentView.sceneParam.QuestEndParam.helper.leader.mitama.status.attack);
            }
            if (this._Subayasa)
            {
                this._Subayasa.text = string.Format("[FFFFFFFF]{0}[-]", base.ParentView.sceneParam.QuestEndParam.helper.leader.mitama.status.speed);
            }
            if (this._Bougyo)
            {
                this._Bougyo.text = string.Format("[FFFFFFFF]{0}[-]", base.ParentView.sceneParam.QuestEndParam.helper.leader.mitama.status.defense);
            }
            if (this._Hissatu1)
            {
                // A missing skill clears the label rather than leaving earlier text in place.
                if(ParentView.sceneParam.QuestEndParam.helper.leader.mitama.skill1 != null)
                {
                    this._Hissatu1.text = ParentView.sceneParam.QuestEndParam.helper.leader.mitama.skill1.name;
                }
                else
                {
                    this._Hissatu1.text = string.Empty;
                }
            }
            if (this._Hissatu2)
            {
                if (ParentView.sceneParam.QuestEndParam.helper.leader.mitama.skill2 != null)
                {
                    this._Hissatu2.text = ParentView.sceneParam.QuestEndParam.helper.leader.mitama.skill2.name;
                }
                else
                {
                    this._Hissatu2.text = string.Empty;
                }
            }
            if (this._Urawaza)
            {
                // side_skill comes from the mitama's master data, while skill1 and skill2 come
                // from the helper's own mitama entry.
                if (ParentView.sceneParam.QuestEndParam.helper.leader.mitama.mitama.side_skill != null)
                {
                    this._Urawaza.text = ParentView.sceneParam.QuestEndParam.helper.leader.mitama.mitama.side_skill.name;
                }
                else
                {
                    this._Urawaza.text = string.Empty;
                }
            }

            // Cleared so that a reinitialised view waits for a fresh choice.
            _FriendRequestSelected = false;
            return result;
        }

        /// <summary>
        /// Handles a toggle change that NGUI reports through UIToggle.current, and only a toggle
        /// turning on counts. OK stores true and NG stores false in ParentView._ApplyfriendRequest,
        /// and both mark the choice as made. Any other toggle name changes nothing but still plays
        /// the confirm sound.
        /// </summary>
        public void onToggleButton()
        {
            if (UIToggle.current.value)
            {
                if (UIToggle.current.name == "OKButton")
                {
                    base.ParentView._ApplyfriendRequest = true;
                    _FriendRequestSelected = true;
                }
                else if (UIToggle.current.name == "NGButton")
                {
                    base.ParentView._ApplyfriendRequest = false;
                    _FriendRequestSelected = true;
                }

                AudioManager.Instance.playSE("se01_ok");
            }
        }

        /// <summary>
        /// Returns false while the base view is not done or no choice has been made, and true
        /// afterwards.
        /// </summary>
        public override bool OnProcess(float ep)
        {
            if (!base.OnProcess(ep))
            {
                return false;
            }

            return (_FriendRequestSelected);
        }
    }
}
