/*
 * Builds the expendition top screen and handles its actions. It preloads mitama icons, then fills
 * a grid with one sorted view per expendition status, plus an optional view for adding a slot.
 * Each view's complete, cancel, detail, immediate-complete and slot-add action opens a dialog or a
 * server request. Cancel and immediate completion run as coroutines that call their service
 * through ServerConnectionManager, then open a result dialog and raise a public callback. Two
 * shared flags stop the same request from starting twice, and updateExpenditionStatus refreshes
 * the done button and count label after setup and after each successful request.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using Garberex.Panel;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using ExpenditionStatus = Garberex.Connection.Model.Common.ExpenditionStatus;
using Garberex.Utility;
using Garberex.Scene.Expendition.Top;
using Garberex.Scene.Expendition.Dialog;

namespace Garberex.Scene.Expendition {

    /// <summary>
    /// Panel that owns the expendition grid and the dialogs opened from it. Every dialog is
    /// instantiated as a child of this panel's GameObject with NGUITools.AddChild, and every prefab
    /// is optional: a missing prefab or component makes the matching action do nothing.
    /// </summary>
    [RequireComponent(typeof(UIPanel))]
    public class TopPanel : BasePanel {

        /// <summary>
        /// Shows the current and maximum expendition count as "current/max", written by
        /// updateExpenditionStatus.
        /// </summary>
        [SerializeField]
        UILabel _ExpenditionInfoLabel;

        /// <summary>
        /// Opens the go-expendition flow through OnGoExpendition; updateExpenditionStatus enables
        /// it only while ExpenditionStatusData reports an empty slot.
        /// </summary>
        [SerializeField]
        UIButton _ExpenditionDoneButton;

        /// <summary>
        /// Parent of every expendition view and of the slot-add view; Reposition is called after
        /// children are added or destroyed so the layout closes gaps.
        /// </summary>
        [SerializeField]
        UIGrid _ExpenditionContainerGrid;

        [SerializeField]
        GameObject _ExpenditionViewPrefab;

        /// <summary>
        /// Visible only when no expendition view was created during OnInitialize; the slot-add view
        /// does not count.
        /// </summary>
        [SerializeField]
        UILabel _EmptySlotLabel;

        [SerializeField]
        GameObject _CancelDialogPrefab;

        /// <summary>
        /// Result dialog opened after a successful cancel request, built from
        /// ExpenditionComplateDialog.
        /// </summary>
        [SerializeField]
        GameObject _ComplateDialogPrefab;

        [SerializeField]
        GameObject _DetailDialogPrefab;

        [SerializeField]
        GameObject _ConfirmDialogPrefab;

        [SerializeField]
        GameObject _IncreaseDoneDialogPrefab;

        /// <summary>
        /// Shared by the immediate-complete and slot-add actions whenever the user holds too little
        /// magatama; its "yes" choice leaves for ShopScene.
        /// </summary>
        [SerializeField]
        GameObject _MagatamaErrorDialogPrefab;

        [SerializeField]
        GameObject _CompleteImmedConfirmDialogPrefab;

        [SerializeField]
        GameObject _CompleteImmedDoneDialogPrefab;

        /// <summary>
        /// Slot-add view created in OnInitialize, kept so removeIncreaseMaxView can destroy it
        /// later; stays null when the slot limit is already reached.
        /// </summary>
        ExpenditionViewCtrl _IncreaseTargetView;

        /// <summary>
        /// True while connectionExpenditionCancel is waiting on the server. Every view action
        /// handler checks it and ignores input while it is set, not only the cancel action.
        /// </summary>
        bool _is_running_connect_expendition_cancel = false;

        /// <summary>
        /// True while connectionExpenditionCompleteImmed runs; it blocks only a second start of
        /// that coroutine, not the other view actions.
        /// </summary>
        bool _is_running_connect_expendition_complete_immed = false;

        /// <summary>
        /// 出陣ボタンを押した際に呼び出されます.
        /// </summary>
        public System.Action OnGoExpendition = () => {};

        /// <summary>
        /// 完了ボタンを押した際に呼び出されます.
        /// </summary>
        public System.Action<ExpenditionStatus> OnComplateExpendition = (arg0) => {};

        /// <summary>
        /// 中止ボタンを押した際に呼び出されます.
        /// </summary>
        public System.Action<ExpenditionStatus> OnCancelExpendition = (arg0) => {};

        /// <summary>
        /// 出陣枠拡張のダイアログを押した際に呼び出されます.
        /// </summary>
        public System.Action<bool> OnIncreaseMax = (arg0) => {};

        /// <summary>
        /// 即時完了ボタンを押した際に呼び出されます.
        /// </summary>
        public System.Action<ExpenditionStatus> OnCompleteImmed = (arg0) => {};

        /// <summary>
        /// Coroutine that sets up the panel once. Icon loading is yielded on first, so views are
        /// built only after MitamaIconCache.Load finishes; then views are created, the grid is laid
        /// out, and the empty label and status are refreshed.
        /// </summary>
        protected override IEnumerator OnInitialize()
        {
            if (_ExpenditionDoneButton)
            {
                // The lambda reads OnGoExpendition at click time, so a handler assigned to the
                // field after initialization is still the one called.
                EventDelegate.Add(_ExpenditionDoneButton.onClick, () => OnGoExpendition());
            }
            // Collects the mitama of every status entry, skipping null entries and entries without
            // a mitama, so the cache is asked only for icons that views can show.
            if (MitamaIconCache && null != ExpenditionStatusData && null != ExpenditionStatusData.status)
            {
                List<UserMitama> mitamas = new List<UserMitama> ();
                foreach (var expendition in ExpenditionStatusData.status)
                {
                    if (null == expendition || null == expendition.mitama)
                    {
                        continue;
                    }
                    mitamas.Add(expendition.mitama);
                }
                yield return MitamaIconCache.Load(mitamas.ToArray());
            }
            // Set only after a view has been fully created and wired, so it stays false when the
            // list is empty or every AddChild or GetComponent fails.
            bool use_views = false;
            if (null != ExpenditionStatusData && null != ExpenditionStatusData.status && _ExpenditionContainerGrid && _ExpenditionViewPrefab)
            {
                // Sorts a copy so the order of ExpenditionStatusData.status itself is left
                // unchanged.
                List<ExpenditionStatus> tmp_list = new List<ExpenditionStatus>(ExpenditionStatusData.status);
                // Completed entries come first, ordered by StartedAt ascending; in-progress
                // entries follow, ordered by EndedAt ascending with id breaking ties. Example: two
                // running entries ending 30 s apart give diff 30, so the earlier-ending one sorts
                // first.
                tmp_list.Sort((x, y) =>
                {
                    if (x.isComplate && y.isComplate)
                    {
                        // Seconds are truncated to int, so two completed entries that started less
                        // than a second apart compare equal and get no further tie-break.
                        return (int)(x.StartedAt - y.StartedAt).TotalSeconds;
                    }
                    if (x.isComplate)
                    {
                        return -1;
                    }
                    if (y.isComplate)
                    {
                        return 1;
                    }
                    var diff = x.EndedAt - y.EndedAt;
                    // The truncation makes end times under one second apart count as equal.
                    // Example: EndedAt differing by 0.7 s gives (int)0.7 == 0, so the entry with
                    // the smaller id comes first.
                    if ((int)diff.TotalSeconds == 0)
                    {
                        return x.id - y.id;
                    }
                    return (int)diff.TotalSeconds;
                });
                int positionNumber = 0;
                foreach (var data in tmp_list)
                {
                    var target = NGUITools.AddChild(_ExpenditionContainerGrid.gameObject, _ExpenditionViewPrefab);
                    if (null == target)
                    {
                        continue;
                    }
                    var view = target.GetComponent<ExpenditionViewCtrl>();
                    if (null == view)
                    {
                        continue;
                    }
                    // Incremented only after a view is confirmed, so positions run 1, 2, 3… over
                    // the views actually created even when some AddChild calls fail.
                    positionNumber = positionNumber + 1;
                    // The final false marks this as a status view; the slot-add view below passes
                    // null data, position 0 and true.
                    view.OnInitialize(this, data, positionNumber, false);
                    // Completing only raises OnComplateExpendition with the view's data; the
                    // listener decides what happens next.
                    view.OnComplate += (_self) =>
                    {
                        if (_is_running_connect_expendition_cancel)
                        {
                            return;
                        }
                        OnComplateExpendition(_self.ExpenditionStatusData);
                    };
                    view.OnCancel += (_self) =>
                    {
                        if (_is_running_connect_expendition_cancel)
                        {
                            return;
                        }
                        if (_CancelDialogPrefab)
                        {
                            var target_dialog = NGUITools.AddChild(gameObject, _CancelDialogPrefab);
                            if (null == target_dialog)
                            {
                                return;
                            }
                            var dialog = target_dialog.GetComponent<ExpenditionCancelDialog>();
                            if (null == dialog)
                            {
                                return;
                            }
                            // On "yes" the cancel coroutine is started before Close.
                            // StartCoroutine runs it synchronously up to its first yield, so the
                            // cancel flag is already set when the dialog closes.
                            dialog.OnSelect += (arg0) =>
                            {
                                if (arg0)
                                {
                                    StartCoroutine(connectionExpenditionCancel(_self));
                                }
                                dialog.Close();
                            };
                            dialog.Open(this, _self.ExpenditionStatusData);
                        }
                    };
                    view.OnDetail += (_self) =>
                    {
                        if (_is_running_connect_expendition_cancel)
                        {
                            return;
                        }
                        if (_DetailDialogPrefab)
                        {
                            var target_dialog = NGUITools.AddChild(gameObject, _DetailDialogPrefab);
                            if (null == target_dialog)
                            {
                                return;
                            }
                            var dialog = target_dialog.GetComponent<PatrolDetailDialog>();
                            if (null == dialog)
                            {
                                return;
                            }
                            // The detail dialog closes on any choice; nothing else is done with
                            // the result.
                            dialog.OnSelect += (arg0) =>
                            {

                                dialog.Close();
                            };
                            dialog.Open(this, _self.ExpenditionStatusData);
                        }
                    };
                    view.OnCompleteImmed += (_self) =>
                    {
                        if (_is_running_connect_expendition_cancel)
                        {
                            return;
                        }
                        // Affordable when held magatama is at least the entry's cost. Example:
                        // cost 5 and 5 held goes to the confirm dialog; 4 held goes to the error
                        // dialog.
                        if (GameDataManager.Instance.User.Magatama >= _self.ExpenditionStatusData.magatama_to_complete_immediately)
                        {
                            if (_CompleteImmedConfirmDialogPrefab)
                            {
                                var target_dialog = NGUITools.AddChild(gameObject, _CompleteImmedConfirmDialogPrefab);
                                if (null == target_dialog)
                                {
                                    return;
                                }
                                var dialog = target_dialog.GetComponent<PatrolCompleteImmedConfirmDialog>();
                                if (null == dialog)
                                {
                                    return;
                                }
                                // Only "yes" starts the request; both branches close the dialog.
                                dialog.OnSelect += (arg0) =>
                                {
                                    if (arg0)
                                    {
                                        StartCoroutine(connectionExpenditionCompleteImmed(_self));
                                        dialog.Close();
                                    }
                                    else
                                    {
                                        dialog.Close();
                                    }

                                };
                                dialog.Open(this, _self.ExpenditionStatusData);
                            }
                        }
                        else
                        {
                            if (_MagatamaErrorDialogPrefab)
                            {
                                var target_dialog = NGUITools.AddChild(gameObject, _MagatamaErrorDialogPrefab);
                                if (null == target_dialog)
                                {
                                    return;
                                }
                                var dialog = target_dialog.GetComponent<PatrolIncreaseMagatamaErrorDialog>();
                                if (null == dialog)
                                {
                                    return;
                                }
                                dialog.OnSelect += (arg0) =>
                                {
                                    // "Yes" loads ShopScene with a black slide and leaves the
                                    // dialog open, since the scene is being replaced; "no" just
                                    // closes it.
                                    if (arg0)
                                    {
                                        SceneLoader.Instance.loadScene("ShopScene", null, SceneLoader.TransitType.BlackSlide);
                                    }
                                    else
                                    {
                                        dialog.Close();
                                    }

                                };
                                // Opened with ExpenditionIncreaseMaxInfo, not with the status
                                // entry, because the same dialog type also serves the slot-add
                                // flow.
                                dialog.Open(this, ExpenditionIncreaseMaxInfo);
                            }
                        }
                    };
                    use_views = true;
                }

                var info = GameDataManager.Instance.User;
                // The slot-add view is added only while the user's max_during_expendition is below
                // limited_max. Example: max 3 and limit 5 adds it; at 5 it is omitted.
                if (info.max_during_expendition < ExpenditionIncreaseMaxInfo.limited_max)
                {
                    // Created after the loop, so it is the last child and sits after all status
                    // views in the grid.
                    var target = NGUITools.AddChild(_ExpenditionContainerGrid.gameObject, _ExpenditionViewPrefab);
                    if (null != target)
                    {
                        var view = target.GetComponent<ExpenditionViewCtrl>();
                        if (null != view)
                        {
                            _IncreaseTargetView = view;
                            view.OnInitialize(this, null, 0, true);
                            view.OnWakuAdd += (self) =>
                            {
                                if (_is_running_connect_expendition_cancel)
                                {
                                    return;
                                }
                                // Compares held magatama with the slot price, not with a status
                                // entry's cost.
                                if (GameDataManager.Instance.User.Magatama >= ExpenditionIncreaseMaxInfo.magatama_price)
                                {
                                    if (_ConfirmDialogPrefab)
                                    {
                                        var target_dialog = NGUITools.AddChild(gameObject, _ConfirmDialogPrefab);
                                        if (null == target_dialog)
                                        {
                                            return;
                                        }
                                        var dialog = target_dialog.GetComponent<PatrolIncreaseConfirmDialog>();
                                        if (null == dialog)
                                        {
                                            return;
                                        }
                                        dialog.OnSelect += (arg0) =>
                                        {
                                            if (arg0)
                                            {
                                                // Only reports the choice through OnIncreaseMax; the
                                                // purchase itself and showIncreaseMaxDoneDialog are
                                                // left to the listener.
                                                OnIncreaseMax(true);
                                            }
                                            dialog.Close();
                                        };
                                        dialog.Open(this, ExpenditionIncreaseMaxInfo);
                                    }
                                }
                                else
                                {
                                    if (_MagatamaErrorDialogPrefab)
                                    {
                                        var target_dialog = NGUITools.AddChild(gameObject, _MagatamaErrorDialogPrefab);
                                        if (null == target_dialog)
                                        {
                                            return;
                                        }
                                        var dialog = target_dialog.GetComponent<PatrolIncreaseMagatamaErrorDialog>();
                                        if (null == dialog)
                                        {
                                            return;
                                        }
                                        dialog.OnSelect += (arg0) =>
                                        {
                                            if (arg0)
                                            {
                                                SceneLoader.Instance.loadScene("ShopScene", null, SceneLoader.TransitType.BlackSlide);
                                            }
                                            else
                                            {
                                                dialog.Close();
                                            }

                                        };
                                        dialog.Open(this, ExpenditionIncreaseMaxInfo);
                                    }
                                }
                            };
                        }
                    }
                }
                // One layout pass after all children, including the slot-add view, have been
                // added.
                _ExpenditionContainerGrid.Reposition();
            }

            if (_EmptySlotLabel)
            {
                // The label is shown exactly when no status view was created.
                NGUITools.SetActive(_EmptySlotLabel.gameObject, !use_views);
            }
            updateExpenditionStatus();
            yield return null;
        }

        /// <summary>
        /// Removes a status view after a successful cancel. DestroyImmediate takes the child out of
        /// the hierarchy at once, so the following Reposition no longer lays it out; a deferred
        /// Destroy would leave it in place until the end of the frame.
        /// </summary>
        private void removeExpenditionView(ExpenditionViewCtrl target)
        {
            if (null == target)
            {
                return;
            }
            DestroyImmediate(target.gameObject);
            _ExpenditionContainerGrid.Reposition();
        }

        /// <summary>
        /// Public so the owner can drop the slot-add view, for example once the limit is reached.
        /// The field is not cleared, but Unity's overloaded null check treats a destroyed object as
        /// null, so a second call does nothing.
        /// </summary>
        public void removeIncreaseMaxView()
        {
            if (null != _IncreaseTargetView)
            {
                DestroyImmediate(_IncreaseTargetView.gameObject);
                _ExpenditionContainerGrid.Reposition();
            }
        }

        /// <summary>
        /// Sends a cancel request for one view. It does nothing if a cancel is already running, the
        /// target is null, or its entry is already complete. Success requires a non-empty user
        /// token and a response status of 0.
        /// </summary>
        IEnumerator connectionExpenditionCancel(ExpenditionViewCtrl target)
        {
            if (_is_running_connect_expendition_cancel)
            {
                yield break;
            }
            if (null == target || target.ExpenditionStatusData.isComplate)
            {
                yield break;
            }
            // Set before the first yield so the view handlers ignore input for the whole request.
            _is_running_connect_expendition_cancel = true;
            if (ServerConnectionManager.Instance)
            {
                bool success = false;
                if (string.IsNullOrEmpty(ServerConnectionManager.Instance.user_token))
                {
                }
                else
                {
                    var service = new ExpenditionCancelService();
                    service.request.expendition_status_id = target.ExpenditionStatusData.id;
                    service.ServiceCallBack += (_sender, e) =>
                    {
                        var casted = _sender as ExpenditionCancelService;
                        // success is written inside the callback and read after the yielded
                        // request returns, so the callback must have run by the time Request's
                        // coroutine ends.
                        success = 0 == casted.response.expenditionCancel.status;
                    };
                    if (ServerConnectionManager.Instance)
                    {
                        yield return ServerConnectionManager.Instance.Request<ExpenditionCancel>(service);
                    }
                }

                // On failure nothing changes on screen; the flag is simply cleared below.
                if (success)
                {
                    if (_ComplateDialogPrefab)
                    {
                        var target_dialog = NGUITools.AddChild(gameObject, _ComplateDialogPrefab);
                        if (null != target_dialog)
                        {
                            var dialog = target_dialog.GetComponent<ExpenditionComplateDialog>();
                            if (null != dialog)
                            {
                                dialog.Open(this, target.ExpenditionStatusData);
                            }
                        }
                    }
                    // Listeners run before the view is destroyed and before the status refresh, so
                    // updateExpenditionStatus sees whatever they changed in ExpenditionStatusData.
                    OnCancelExpendition(target.ExpenditionStatusData);
                    removeExpenditionView(target);
                    updateExpenditionStatus();
                }
            }


            // Reached on every path that set the flag, including a missing token or a failed
            // request, so later actions are accepted again.
            _is_running_connect_expendition_cancel = false;
            yield break;
        }

        /// <summary>
        /// Public coroutine that shows the slot-increase done dialog and, when yielded on, does not
        /// finish until that dialog is dismissed. If the prefab or component is missing it ends at
        /// once.
        /// </summary>
        public IEnumerator showIncreaseMaxDoneDialog()
        {
            if (_IncreaseDoneDialogPrefab)
            {
                bool dialogClosed = false;
                var target_dialog = NGUITools.AddChild(gameObject, _IncreaseDoneDialogPrefab);
                if (null != target_dialog)
                {
                    var dialog = target_dialog.GetComponent<PatrolIncreaseDoneDialog>();
                    if (null != dialog)
                    {
                        dialog.OnSelect += (arg0) =>
                        {
                            dialog.Close();
                            dialogClosed = true;
                        };
                        dialog.Open(this, ExpenditionIncreaseMaxInfo);
                        // Polls each frame until the OnSelect handler sets dialogClosed.
                        yield return new WaitUntil(() => {
                            return dialogClosed == true;
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Asks the server to complete one running entry at once. On result 0 the user's free and
        /// paid magatama from the response are stored, a done dialog is shown, and the header's
        /// user parameters are refreshed. It does nothing if it is already running or the entry is
        /// null or complete.
        /// </summary>
        IEnumerator connectionExpenditionCompleteImmed(ExpenditionViewCtrl target)
        {
            if (_is_running_connect_expendition_complete_immed)
            {
                yield break;
            }
            if (null == target || target.ExpenditionStatusData.isComplate)
            {
                yield break;
            }
            _is_running_connect_expendition_complete_immed = true;
            if (ServerConnectionManager.Instance)
            {
                bool success = false;
                if (string.IsNullOrEmpty(ServerConnectionManager.Instance.user_token))
                {
                }
                else
                {
                    var service = new ExpenditionCompleteImmediatelyService();
                    service.request.expendition_status_id = target.ExpenditionStatusData.id;
                    service.ServiceCallBack += (_sender, e) =>
                    {
                        var casted = _sender as ExpenditionCompleteImmediatelyService;
                        var result = casted.response.expenditionCompleteImmediately.result;
                        if (result == 0)
                        {
                            success = true;
                            var user = casted.response.expenditionCompleteImmediately.data.user;
                            // Updates magatama inside the callback, so the balance is current
                            // before the header refresh below reads it.
                            GameDataManager.Instance.setMagatama(user.free_magatama, user.paid_magatama);
                        }
                        else
                        {
                            Debug.Log("ExpenditionCompleteImmediatelyService : error");
                        }

                    };
                    if (ServerConnectionManager.Instance)
                    {
                        yield return ServerConnectionManager.Instance.Request<ExpenditionCompleteImmediately>(service);
                    }
                }

                if (success)
                {
                    if (_CompleteImmedDoneDialogPrefab)
                    {
                        var target_dialog = NGUITools.AddChild(gameObject, _CompleteImmedDoneDialogPrefab);
                        if (null != target_dialog)
                        {
                            var dialog = target_dialog.GetComponent<PatrolCompImmedDoneDialog>();
                            if (null != dialog)
                            {
                                // OnComplateExpendition is raised only when this done dialog is
                                // dismissed, so with no prefab or component the completion
                                // callback is not raised here. The view itself is not removed in
                                // this coroutine.
                                dialog.OnSelect += (arg0) =>
                                {
                                    OnComplateExpendition(target.ExpenditionStatusData);
                                    dialog.Close();
                                };
                                dialog.Open(this);
                            }
                        }
                    }
                    updateExpenditionStatus();
                    // Finds HeaderPanelControl under the root object so the header shows the new
                    // magatama balance.
                    transform.FindRootObject().GetComponentInChildren<HeaderPanelControl>().SetUserParameters();
                }
            }


            // Cleared on every path once the coroutine has started the request, allowing another
            // immediate completion.
            _is_running_connect_expendition_complete_immed = false;
            yield break;
        }

        /// <summary>
        /// 出陣枠が空いているかどうか表示を更新します.
        /// </summary>
        public void updateExpenditionStatus()
        {
            // Each part is refreshed only when its widget and ExpenditionStatusData exist, so
            // calling this before the data is set leaves the widgets unchanged.
            if (_ExpenditionDoneButton && ExpenditionStatusData != null)
            {
                _ExpenditionDoneButton.isEnabled = ExpenditionStatusData.isEmptySlot;
            }
            if (_ExpenditionInfoLabel && ExpenditionStatusData != null)
            {
                // Example: current_count 2 and max_count 3 display as "2/3".
                _ExpenditionInfoLabel.text = string.Format("{0}/{1}", ExpenditionStatusData.current_count, ExpenditionStatusData.max_count);
            }
        }
    }
}
