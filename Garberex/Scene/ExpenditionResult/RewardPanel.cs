/*
 * Controls the expedition reward panel. On initialize it reads the completion data from the parent
 * scene, fills the base drop view, adds any coin drops to the user's coin total, and sets up up to
 * two paid additional-drop views. Selecting an additional view opens a confirmation dialog.
 * Confirming starts a coroutine that asks the server for the extra drop, then updates the user's
 * currency, refreshes the header and unlocks the view. A flag stops a second request from starting
 * while one is still running.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Garberex.Panel;
using Garberex.Utility;

using Garberex.Const;
using Garberex.Connection;
using Garberex.Connection.Model;
using Garberex.Connection.Service;

using Garberex.UI.DropItem;

namespace Garberex
{
    namespace Scene
    {
        namespace ExpenditionResult
        {
            /// <summary>
            /// 遠征報酬パネルの制御
            /// </summary>
            [RequireComponent(typeof(UIPanel))]
            public class RewardPanel : BasePanel, IDropViewController
            {
                [SerializeField]
                private DropViewCtrl _ItemSet;

                [SerializeField]
                private AdditionalDropViewCtrl _ItemIncreaseSet1;

                [SerializeField]
                private AdditionalDropViewCtrl _ItemIncreaseSet2;

                [SerializeField]
                private GameObject _SubmitComfirmDialogPrefab;

                /// <summary>
                /// True only while additionalItem is between its guard and its final reset. A
                /// confirm that arrives during that time is ignored.
                /// </summary>
                private bool _is_running_additional_item = false;

                #region UIParts リソース入出力用
                /// <summary>
                /// アイテムアイコンのキャッシュ。
                /// </summary>
                public Garberex.Assets.ItemIconCache CacheItemIcon
                {
                    get
                    {
                        return this.ItemIconCache;
                    }
                }
                #endregion

                /// <summary>
                /// 初期化
                /// </summary>
                /// <returns>The initialize.</returns>
                protected override IEnumerator OnInitialize()
                {
                    Connection.Model.ExpenditionComplate complate_data = this.ParentScene.sceneParam.expenditionCompleteData;
                    // Without completion data, no view is initialized and no coins are added.
                    if (complate_data == null)
                    {
                        yield break;
                    }
                    if (this._ItemSet)
                    {
                        this._ItemSet.Initialize(this, complate_data.drops, false);
                    }

                    // Item id 1 is counted as coin and added to the local total. For example, a
                    // drop {id 1, num 300} raises User.coin by 300. Each matching entry adds its
                    // own num.
                    foreach (Garberex.Connection.Model.Common.Item item in complate_data.drops)
                    {
                        //コインを足しておく
                        if (item.id == 1)
                        {
                            GameDataManager.Instance.User.coin += item.num;
                        }
                    }

                    // For example, released_feature 0 gives isLock true, and 1 or more gives
                    // false.
                    bool isLock = 1 > GameDataManager.Instance.User.released_feature; //開放機能が1つもないときは有償召喚がロックされているので、はずれたアイテムはロックする
                    // The first view needs at least one additional_drop entry. The second view
                    // needs at least two and is also given the first view.
                    if (this._ItemIncreaseSet1 && complate_data.additional_drop != null && 0 < complate_data.additional_drop.Count)
                    {
                        this._ItemIncreaseSet1.Initialize(this, complate_data.additional_drop[0].items, complate_data.additional_drop[0].cost, isLock, null);
                        // Both views route their selection to the same confirmation flow.
                        this._ItemIncreaseSet1.OnSelect += (itemView) =>
                            {
                                this.startAdditionalItem(itemView);
                            };
                    }
                    if (this._ItemIncreaseSet2 && complate_data.additional_drop != null && 1 < complate_data.additional_drop.Count)
                    {
                        this._ItemIncreaseSet2.Initialize(this, complate_data.additional_drop[1].items, complate_data.additional_drop[1].cost, isLock, this._ItemIncreaseSet1);
                        this._ItemIncreaseSet2.OnSelect += (itemView) =>
                            {
                                this.startAdditionalItem(itemView);
                            };
                    }

                    yield return null;
                }

                /// <summary>
                /// 追加報酬獲得実行。
                /// </summary>
                private void startAdditionalItem(AdditionalDropViewCtrl itemView)
                {
                    // Dialogを表示して、Okだったらアイテム開放をする
                    GameObject dialog_object = NGUITools.AddChild(this.gameObject, this._SubmitComfirmDialogPrefab);
                    // The dialog is created as a child of this panel from the prefab, so it
                    // appears within this panel's hierarchy.
                    Dialog.AdditionalComfirmDialog dialog = dialog_object.GetComponent<Dialog.AdditionalComfirmDialog>();
                    dialog.OnSelect += (result) =>
                    {
                        // Only a positive answer starts the request. The dialog closes either way.
                        if (result)
                        {
                            this.StartCoroutine(this.additionalItem(itemView));
                        }
                        dialog.Close();
                    };
                    // The cost shown in the dialog comes from the selected view.
                    dialog.Open(itemView.NeedCost);
                }

                /// <summary>
                /// 追加ルート消化
                /// </summary>
                /// <returns></returns>
                private IEnumerator additionalItem(AdditionalDropViewCtrl itemView)
                {
                    // Re-entry guard: a second confirmation during a pending request ends at once,
                    // without a request.
                    if (this._is_running_additional_item)
                    {
                        yield break;
                    }
                    this._is_running_additional_item = true;


                    Connection.Model.ExpenditionAdditionalDrop additional_drop_data = null;
                    // With an empty token no request is sent. additional_drop_data stays null,
                    // nothing changes and the flag is cleared.
                    if (!string.IsNullOrEmpty(ServerConnectionManager.Instance.user_token))
                    {
                        ExpenditionAdditionalDropService service = new ExpenditionAdditionalDropService();
                        service.request.expendition_status_id = this.ParentScene.sceneParam.expenditionCompleteData.status.id;
                        // The callback stores the response in the captured local. That value is
                        // read after the request's yield returns.
                        service.ServiceCallBack += (_sender, e) =>
                            {
                                Garberex.Connection.Service.ExpenditionAdditionalDropService eads = _sender as Garberex.Connection.Service.ExpenditionAdditionalDropService;
                                additional_drop_data = eads.response.expenditionAdditionalDrop.data;
                            };

                        if (ServerConnectionManager.Instance)
                        {
                            yield return ServerConnectionManager.Instance.Request<Connection.Model.ExpenditionAdditionalDrop>(service);
                        }
                    }

                    if (additional_drop_data != null)
                    {
                        if (additional_drop_data.user != null && GameDataManager.Instance && GameDataManager.Instance.User != null)
                        {
                            // Magatama balances are replaced with the server's values, while coin
                            // drops below are added to the local total.
                            GameDataManager.Instance.User.paid_magatama = additional_drop_data.user.paid_magatama;
                            GameDataManager.Instance.User.free_magatama = additional_drop_data.user.free_magatama;
                        }
                        foreach (Garberex.Connection.Model.Common.Item item in additional_drop_data.drops)
                        {
                            //コインを足しておく
                            if (item.id == 1)
                            {
                                // The same coin rule as in OnInitialize: only items with id 1 add
                                // to User.coin.
                                GameDataManager.Instance.User.coin += item.num;
                            }
                        }

                        // The header is searched for from the root object, so it can live outside
                        // this panel's hierarchy. Refreshing it makes the new currency values
                        // visible.
                        HeaderPanelControl header_obj = this.transform.FindRootObject().GetComponentInChildren<HeaderPanelControl>();
                        if (header_obj != null)
                        {
                            header_obj.SetUserParameters();
                        }
                        // Only runs after a successful response, so the view keeps its locked
                        // state when the request fails or is skipped.
                        itemView.Unlock(additional_drop_data.drops, additional_drop_data.new_acquired_items);
                    }

                    // Reset on every path that passes the guard, including the no-token and
                    // no-data paths.
                    this._is_running_additional_item = false;
                }

            }
        }
    }
}
