/*
 * Runs the account-transfer popup as a set of panels, each with its own DialogAction, and drives
 * server calls from their buttons. onShow opens the starting panel chosen by detailType. Panel 1
 * sends an email to TransferSetting and moves to panel 2 on success or to the error panel 7. Panel
 * 4 checks an email with TransferToken, and panel 5 sends a code to TransferCheck and then to
 * TransferExec, which saves new user data and loads TitleScene. action_dialog always tracks the
 * visible panel's DialogAction, and the close and switch methods act on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.Connection.Model;
using Garberex.Data.User;
using Garberex.Scene;
using Garberex.Utility;
using Garberex.Tween;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.UI {

    public class TransferPopWindow : CommonPopWindowBase
    {
        /// <summary>
        /// onShow opens a starting panel only for TYPE_1, TYPE_3 and TYPE_4_1; any other value
        /// shows no panel before base.onShow runs.
        /// </summary>
        public enum Detailtype
        {
            NONE = 0,
            TYPE_1,
            TYPE_2,
            TYPE_3,
            TYPE_4_1,
            TYPE_4_2,
            TYPE_5,
            TYPE_6,
            TYPE_7
        }
        /// <summary>
        /// Must be set before onShow, which reads it once to pick the starting panel.
        /// </summary>
        public Detailtype detailType { get; set; }
        [SerializeField] private GameObject _detailtype_1;
        [SerializeField] private UIInput _inputEmail;
        [SerializeField] private GameObject _detailtype_2;
        [SerializeField] private GameObject _detailtype_3;
        [SerializeField] private UILabel _configured_email;
        [SerializeField] private GameObject _detailtype_4;
        [SerializeField] private GameObject _display_1;
        [SerializeField] private GameObject _display_2;
        [SerializeField] private UIInput _inputTransferMail;
        [SerializeField] private GameObject _detailtype_5;
        [SerializeField] private GameObject _display_5_1;
        [SerializeField] private GameObject _display_5_2;
        [SerializeField] private UIInput _inputTransferCode;
        [SerializeField] private GameObject _detailtype_6;
        [SerializeField] private GameObject _detailtype_7;

        /// <summary>
        /// The DialogAction of the panel now on screen. CloseActionDialog, OnCloseErrorDialog and
        /// OpneTransferSetting call through it without a null check, so onShow or a callback must
        /// have set it first.
        /// </summary>
        private DialogAction action_dialog = null;
        /// <summary>
        /// Holds the trimmed address after a submit on panel 1. Panel 3 displays it when it is set
        /// before onShow.
        /// </summary>
        public string email_address;
        private UserData userData;

        public void onShow()
        {
            // Cleared first so a detailType with no matching case leaves no stale panel reference.
            action_dialog = null;
            switch( this.detailType )
            {
                case Detailtype.TYPE_1:
                    _detailtype_1.SetActive( true );
                    action_dialog = _detailtype_1.GetComponent<DialogAction>();
                    action_dialog.OpenTween();
                    break;
                case Detailtype.TYPE_3:
                    _detailtype_3.SetActive( true );
                    _configured_email.text = this.email_address;
                    action_dialog = _detailtype_3.GetComponent<DialogAction>();
                    action_dialog.OpenTween();
                    break;
                case Detailtype.TYPE_4_1:
                    _detailtype_4.SetActive( true );
                    _display_1.SetActive( true );
                    action_dialog = _detailtype_4.GetComponent<DialogAction>();
                    action_dialog.OpenTween();
                    break;
            }
            base.onShow();
        }

        public void OnSubmitTransfer()
        {
            // Empty input sends nothing; otherwise the value is trimmed before it is stored and
            // sent.
            if( _inputEmail.value != string.Empty )
            {
                this.email_address = _inputEmail.value.Trim();
                StartCoroutine( this.CoTransferSetting() );
            }
        }

        private IEnumerator CoTransferSetting()
        {
            TransferSettingService service = new TransferSettingService();
            service.request.email = this.email_address;
            // Runs when the response arrives; a result of 0 means success and any other value is
            // treated as failure.
            service.ServiceCallBack += (_sender, e) =>
            {
                TransferSettingService result = e.result as TransferSettingService;
                if( result.response.transferSetting.result == 0 )
                {
                    // Panel 1 is hidden before the next panel opens, so only one panel is active
                    // at a time.
                    _detailtype_1.SetActive( false );
                    action_dialog = null;
                    _detailtype_2.SetActive( true );
                    action_dialog = _detailtype_2.GetComponent<DialogAction>();
                    action_dialog.OpenTween();
                }
                else
                {
                    NotEditor.Debug.LogWarning( "移行設定 API 失敗" );
                    _detailtype_1.SetActive( false );
                    action_dialog = null;
                    // Panel 7 is the error panel; OnCloseErrorDialog returns from it to panel 1.
                    _detailtype_7.SetActive( true );
                    action_dialog = _detailtype_7.GetComponent<DialogAction>();
                    action_dialog.OpenTween();
                }
            };
            // Yielding the request keeps this coroutine alive until the request completes; the
            // callback must be attached before this line so it sees the response.
            yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<TransferSetting>( service );
        }

        public void OnClickTransferExec()
        {
            StartCoroutine( CoCheckTransferToken() );
        }

        private IEnumerator CoCheckTransferToken()
        {
            TransferTokenService service = new TransferTokenService();
            // The address comes from panel 4's own field, not from email_address.
            service.request.email = _inputTransferMail.value.Trim();
            service.ServiceCallBack += (_sender, e) =>
            {

                TransferTokenService result = e.result as TransferTokenService;
                if( result.response.transferToken.result == 0 )
                {
                    _detailtype_4.SetActive( false );
                    action_dialog = null;
                    _detailtype_5.SetActive( true );
                    _display_5_1.SetActive( true );
                    action_dialog = _detailtype_5.GetComponent<DialogAction>();
                    action_dialog.OpenTween();
                }
                else
                {
                    NotEditor.Debug.LogWarning( "移行トークン API : 移行設定が完了していない" );
                    // On failure panel 4 stays open and swaps its first display for the second, so
                    // the user sees a message without a panel change.
                    _display_1.SetActive( false );
                    _display_2.SetActive( true );
                }
            };
            yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<TransferToken>( service );
        }

        public void OnSubmitToken()
        {
            if( _inputTransferCode.value != string.Empty )
            {
                StartCoroutine( this.CoTransferToken() );
            }
        }

        private IEnumerator CoTransferToken()
        {
            TransferCheckService service = new TransferCheckService();
            // The code is read here and read again in CoTransferExec, so the field must stay
            // unchanged between the two requests.
            service.request.token = _inputTransferCode.value.Trim();
            service.ServiceCallBack += ( _sender, e ) =>
            {
                TransferCheckService result = e.result as TransferCheckService;
                if( result.response.transferCheck.result == 0 ){
                    // A valid code chains straight into the execute request without any further
                    // user action.
                    StartCoroutine( this.CoTransferExec() );
                }
                else
                {
                    NotEditor.Debug.LogWarning( "移行確認 API : トークンが誤っている" );
                    // On a wrong code panel 5 stays open and swaps display_5_1 for display_5_2.
                    _display_5_1.SetActive( false );
                    _display_5_2.SetActive( true );
                }
            };
            yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<TransferCheck>( service );
        }

        private IEnumerator CoTransferExec()
        {
            TransferExecService service = new TransferExecService();
            service.request.token = _inputTransferCode.value.Trim();
            service.ServiceCallBack += ( _sender, e) =>
            {
                TransferExecService result = e.result as TransferExecService;
                if( result.response.transferExec.result == 0 )
                {
                    // A fresh UserData is built from the server's id and token and replaces the
                    // saved file. The title scene is then reloaded, so the transferred account
                    // takes effect.
                    this.userData = new UserData();
                    this.userData.id = result.response.transferExec.data.user_id;
                    this.userData.token = result.response.transferExec.data.user_token;
                    this.userData.isSetBirthday = true;
                    PersistentData.Save<UserData>( this.userData, UserData.SAVE_FILENAME );
                    SingletonMonoBehaviour<SceneLoader>.Instance.loadScene( "TitleScene", SceneLoader.TransitType.BlackSlide );
                }
                else
                {
                    // On failure only a warning is logged and the screen stays as it is.
                    NotEditor.Debug.LogWarning( "移行実行 API : トークンが誤っている" );
                }
            };
            yield return SingletonMonoBehaviourAuto<ServerConnectionManager>.Instance.Request<TransferExec>( service );   
        }

        public void CloseActionDialog()
        {
            // Closes the current panel's tween with true and leaves action_dialog pointing at it.
            action_dialog.CloseTween( true );
        }

        public void OnCloseButton()
        {
            onClose();
        }

        public void OnCloseErrorDialog()
        {
            // Closes the error panel, deactivates it and reopens panel 1 so the email can be
            // entered again.
            action_dialog.CloseTween( true );
            _detailtype_7.SetActive( false );
            action_dialog = null;
            _detailtype_1.SetActive( true );
            action_dialog = _detailtype_1.GetComponent<DialogAction>();
            action_dialog.OpenTween();
        }

        /// <summary>
        /// Opens panel 1 from another panel; action_dialog then points at panel 1.
        /// </summary>
        public void OpneTransferSetting()
        {
            // Whatever panel is current is closed first; action_dialog must already be set.
            action_dialog.CloseTween( true );
            action_dialog = null;
            _detailtype_1.SetActive( true );
            DialogAction action_setting = _detailtype_1.GetComponent<DialogAction>();
            action_dialog = action_setting;
            action_setting.OpenTween();
        }

    }

}
