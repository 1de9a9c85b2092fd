/*
 * Dialog that shows a fourteen-box consecutive-login bonus calendar. Open reads the first
 * consecutive-days entry and fills the grid with prefab copies, plus a preplaced large box for the
 * last day. For each box it starts a coroutine that shows past days statically, animates today's
 * box after one second and hides later days. Item icons are then loaded from an asset bundle one
 * by one, and the opening tween plays after the loading loop. The OK button stays disabled until
 * today's animation finishes and reports through OnSelect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Connection.Model.Common;
using System.Linq;

namespace Garberex.Scene
{
    [RequireComponent(typeof(Garberex.Tween.DialogAction))]
    public class LoginBonusDialog : MonoBehaviour
    {
        /// <summary>
        /// Number of boxes. Box numbers 1 to 14 are compared with today's day count, and box 14 is
        /// the preplaced large box.
        /// </summary>
        const int BonusItemMax = 14; //最終日のアイテム数

        [SerializeField] UIButton _OkButton;
        [SerializeField] UIGrid _ItemBoxGrid;
        [SerializeField] GameObject _ItemBoxPrefab;
        [SerializeField] GameObject _ItemBoxLarge;
        [SerializeField] UILabel _TokinmaruMessage;
        List<GameObject> _ItemBoxList;

        LoginBonus.LoginBonusConsectiveDays _LoginBonus;

        Garberex.Tween.DialogAction _cache_dialog_action;

        /// <summary>
        /// Both callbacks start as no-op lambdas, so they can be invoked without null checks.
        /// </summary>
        public System.Action<bool> OnSelect = (a) => { };
        public System.Action<bool> OnComplete = (a) => { };

        #region properties
        /// <summary>
        /// cache component
        /// </summary>
        public Garberex.Tween.DialogAction CacheDialogAction
        {
            get { return _cache_dialog_action ?? (_cache_dialog_action = GetComponent<Garberex.Tween.DialogAction>()); }
        }
        #endregion

        #region MonoBehaviour methods
        void Start()
        {
            if (_OkButton)
            {
                EventDelegate.Add(_OkButton.onClick, delegate ()
                {
                    OnSelect(true);
                });

                // Stays disabled until today's box finishes its animation.
                _OkButton.isEnabled = false;
            }
        }

        /// <summary>
        /// After the delay, type 0 shows the tween target without playing it. Type 1 plays it and,
        /// when it finishes, fires OnComplete and enables OK. Any other value hides it.
        /// </summary>
        IEnumerator PlayTweenDelay(float delay, GameObject obj, int type)
        {
            yield return new WaitForSeconds(delay);

            if(obj != null)
            {
                UIPlayTween player = obj.GetComponent<UIPlayTween>();
                if (type == 0) //停止
                {
                    player.enabled = false;
                    player.tweenTarget.SetActive(true);
                }
                else if (type == 1)　//アニメーション再生
                {
                    player.enabled = true;
                    player.tweenTarget.SetActive(true);
                    player.Play(true);
                    // Set replaces any earlier onFinished handlers, so only this one runs.
                    EventDelegate.Set(player.onFinished, delegate ()
                        {
                            //アニメーション終了したらコールバック発火
                            OnComplete(true);

                            //OKボタン有効
                            _OkButton.isEnabled = true;
                        }
                    );
                }
                else
                {
                    player.enabled = false;
                    player.tweenTarget.SetActive(false);
                }
            }
        }

        #endregion

        #region initialize
        public void Open(Garberex.Connection.Model.Common.LoginBonus loginBonus)
        {
            // Only the first consecutive-days entry is used.
            _LoginBonus = loginBonus.consective_days[0];

            // A new list is built on each Open, and SetIcon walks it in box-number order.
            _ItemBoxList = new List<GameObject>();

            var item = _LoginBonus.today;

            if (_TokinmaruMessage != null)
            {
                _TokinmaruMessage.text = item.message;
            }

            if(_ItemBoxGrid != null && _ItemBoxPrefab != null)
            {
                for (int i = 1; i <= BonusItemMax; i++)
                {
                    //gridにitembox追加
                    GameObject tempObj;
                    if (i == BonusItemMax)
                    {
                        tempObj = _ItemBoxLarge;
                    }
                    else
                    {
                        tempObj = Instantiate(_ItemBoxPrefab) as GameObject;
                        // Parented to the grid so that Reposition below lays it out; the scale is
                        // reset to one after reparenting.
                        tempObj.transform.parent = _ItemBoxGrid.transform;
                        tempObj.transform.localScale = Vector3.one;
                    }
                    _ItemBoxList.Add(tempObj);

                    //gridアニメーション追加
                    float delay;
                    int type;
                    int day = item.days;
                    // E.g. on day 3, boxes 1 and 2 show statically, box 3 animates after one
                    // second and boxes 4 to 14 are hidden. A day outside 1 to 14 matches no box,
                    // so OnComplete never fires and OK stays disabled.
                    if (i < day)//1回以上押してる　1～6
                    {
                        type = 0;
                        delay = 0;
                    }
                    else if (i == day)//当日　0(1～6)
                    {
                        type = 1;
                        delay = 1;
                    }
                    else
                    {
                        type = 2;
                        delay = 0;
                    }

                    StartCoroutine(PlayTweenDelay(delay, tempObj, type));
                }

                // Called once after every box is added, so the grid lays them all out together.
                _ItemBoxGrid.Reposition();
            }

            // The box coroutines are already running, so today's one-second timer does not wait
            // for the icons to load.
            StartCoroutine(SetIcon());
        }

        public IEnumerator SetIcon()
        {
            var idx = 0;
            foreach (GameObject itembox in _ItemBoxList)
            {
                if (itembox != null)
                {
                    // Icons are matched to boxes by position and stop when the reward list runs
                    // out, so at most list.Count boxes get an icon.
                    if (idx >= _LoginBonus.list.Count())
                    {
                        break;
                    }

                    AssetBundleLoadAssetOperation itemIconRequest = AssetBundleManager.LoadAssetAsync("item/icon.unity3d", _LoginBonus.list[idx].asset_id, typeof(Texture2D));

                    // idx still advances when the request is null, which keeps later icons lined
                    // up with their boxes.
                    if (itemIconRequest != null)
                    {
                        yield return StartCoroutine(itemIconRequest);

                        Texture2D asset = itemIconRequest.GetAsset<Texture2D>();

                        UITexture itemIcon = itembox.GetComponentInChildren<UITexture>();

                        if (itemIcon != null)
                        {
                            itemIcon.mainTexture = asset;
                            // The large last-day box gets a 288 by 288 icon; every other box gets
                            // 130 by 130.
                            if (itembox == _ItemBoxLarge)
                            {
                                itemIcon.width = 288;
                                itemIcon.height = 288;
                            }
                            else
                            {
                                itemIcon.width = 130;
                                itemIcon.height = 130;
                            }
                        }
                    }

                    idx++;
                }
            }

            // The opening tween plays only after every icon request has been awaited.
            if (CacheDialogAction)
            {
                CacheDialogAction.OpenTween();
            }
        }
        #endregion

        #region public methods
        public void Close()
        {
            if (CacheDialogAction)
            {
                CacheDialogAction.CloseTweenWithDestroy();
            }
        }
        #endregion
    }
}
