/*
 * Gacha quest stage screen. Initialize shows the stage title and builds a stage view for the first
 * gacha event. Selecting that view opens a GachaQuestDetail popup whose callbacks come back here.
 * A draw request stores the chosen quest and route in QuestData and then runs OnSelect; the other
 * callbacks open the banner web view, the magatama shortage dialog or the quest closed dialog.
 * QuestData is the object passed to Initialize, so the values written to it are what OnSelect
 * listeners read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.UI;
using Garberex.Utility;
using Garberex.Utility.NotEditor;
using Garberex.Connection.Model.Common;
using static Garberex.Connection.Model.QuestTop;
using Garberex.Scene.QuestTop;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene.QuestTop
{
    public class GachaQuestStage : MonoBehaviour
    {


        [SerializeField]
        private UILabel _TitleLabel;
        [SerializeField]
        private UIGrid _StageviewContainer;
        [SerializeField]
        private GameObject _GachaStageViewPrefab;
        [SerializeField]
        private GameObject _GachaDetailPrefab;
        [SerializeField]
        private GameObject _WebViewPrefab;
        [SerializeField]
        private GameObject _MagatamaErrorDialogPrefab;
        [SerializeField]
        private GameObject _QuestClosedDialogPrefab;
         

        /// <summary>
        /// Run once a draw is chosen, after CurrentQuest and CurrentGachaRoute have been written to
        /// QuestData.
        /// </summary>
        public List<EventDelegate> OnSelect = new List<EventDelegate>();
        public List<EventDelegate> OnCancel = new List<EventDelegate>();


        public QuestTopScene.QuestParam QuestData
        {
            get;
            private set;
        }
        public Garberex.Connection.Model.Common.QuestStage CurrentStageData
        {
            get;
            private set;
        }
        public GachaEvent[] QuestGachaData
        {
            get;
            private set;
        }
        
        /// <summary>
        /// questData is asserted non-null, and its gacha event list must hold at least one entry
        /// because only element 0 is shown. The coroutine ends after the stage view has been built.
        /// </summary>
        public IEnumerator Initialize(QuestTopScene.QuestParam questData)
        {
            Debug.Assert(null != questData);
            
            this.QuestData = questData;
            this.QuestGachaData = questData.QuestTopData.events.gacha;
            this.CurrentStageData = questData.CurrentStage;
            if (this._TitleLabel)
            {
                this._TitleLabel.text = this.CurrentStageData.name;
            }
            GachaEvent target_data = this.QuestGachaData[ 0 ] ;
            yield return StartCoroutine(setupView(target_data));
        }

        /// <summary>
        /// Adds the stage view prefab under the grid and subscribes to its selection. If the
        /// instance or its GachaStageViewCtrl is missing, it stops without a view.
        /// </summary>
        private IEnumerator setupView(GachaEvent targetQuest )
        {
            GameObject target = NGUITools.AddChild(this._StageviewContainer.gameObject, this._GachaStageViewPrefab);
            if (null == target)
            {
                yield break;
            }
            GachaStageViewCtrl stage_view = target.GetComponent<GachaStageViewCtrl>();
            if (null == stage_view)
            {
                yield break;
            }
            stage_view.OnInitialize(targetQuest );
            stage_view.OnSelect += onSelectQuest;
            
            yield return null;
    }

        /// <summary>
        /// Shared by the single and ten-draw buttons; the route argument is what tells them apart.
        /// The quest is always the first quest of the event's stage. Both values are written before
        /// OnSelect runs, so listeners see the new choice.
        /// </summary>
        private void CallonSelectQuest( GachaEvent targetQuestData ,QuestGachaRoute targetRoot )
        {
            this.QuestData.CurrentQuest = targetQuestData.stage.quests[ 0 ];
            this.QuestData.CurrentGachaRoute = targetRoot;
            Debug.LogWarning(this.QuestData.CurrentGachaRoute.route_id);
            EventDelegate.Execute(this.OnSelect);
        }
        private void onSelectQuest( GachaEvent targetQuestData )
        {
            StartCoroutine(CoonSelectQuest( targetQuestData ) );
        }

        /// <summary>
        /// Creates a new detail popup for each selection and hooks its callbacks before
        /// SetEventData and onShow. It then waits frame by frame until the popup reports closed.
        /// </summary>
        private IEnumerator CoonSelectQuest( GachaEvent targetQuestData )
        {
            GameObject target = NGUITools.AddChild(this.gameObject, this._GachaDetailPrefab);
            if (null == target)
            {
                yield break;
            }
            GachaQuestDetail detailViewPop = target.GetComponent<GachaQuestDetail >();
            detailViewPop.OnShowWebView += onShowWebView;
            detailViewPop.OnSelectOne += CallonSelectQuest;
            detailViewPop.OnSelectTen += CallonSelectQuest;
            detailViewPop.OnMagatamaError += CallonMagatamaError;
            detailViewPop.OnQuestClosed += CallOnQuestClosed;
            detailViewPop.SetEventData( targetQuestData );
            detailViewPop.onShow();
            while(!detailViewPop.isClosed)
            {
                yield return null;
            }
        }

        private void onShowWebView( GachaEvent targetQuestData )
        {
            StartCoroutine(CoonShowWebView( targetQuestData ) );
        }
        

        
        /// <summary>
        /// Instantiates the web view and parents it to this object. It then opens the event's
        /// banner URL and keeps the coroutine alive until the window closes.
        /// </summary>
        private IEnumerator CoonShowWebView( GachaEvent targetQuestData )
        {
            WebViewPopWindow webViewPop = null;
            GameObject go = (GameObject)GameObject.Instantiate(_WebViewPrefab) as GameObject;
            go.transform.parent = this.transform;
            webViewPop = go.GetComponent<WebViewPopWindow>();
            webViewPop.openUrl = targetQuestData.quest_gacha[0].banner;
            webViewPop.onShow();
            while(!webViewPop.isClosed)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Does nothing when no prefab is set. Choosing yes leaves for the shop scene with a black
        /// slide transition; choosing no only closes the dialog.
        /// </summary>
        public void CallonMagatamaError( GachaEvent targetQuestData )
        {
            if( _MagatamaErrorDialogPrefab )
            {
                GameObject go = NGUITools.AddChild(this.gameObject, this._MagatamaErrorDialogPrefab);
                if (null == go)
                {
                    return;
                }
                MagatamaShortageDialog dialog = go.GetComponent<MagatamaShortageDialog>();
                if (null == dialog)
                {
                    return;
                }
                
                dialog.OnSelect += (bool _onSelect) =>
                {
                    if (_onSelect)
                    {
                        SceneLoader.Instance.loadScene("ShopScene",null, SceneLoader.TransitType.BlackSlide );
                    }
                    else
                    {
                        dialog.Close();
                    }
                };
                dialog.Open ();
            }
        }
        /// <summary>
        /// Follows the same pattern as the shortage dialog, but only a negative answer is handled,
        /// and it closes the dialog. A positive answer has no effect here.
        /// </summary>
        public void CallOnQuestClosed( GachaEvent targetQuestData )
        {
            if( _QuestClosedDialogPrefab )
            {
                GameObject go = NGUITools.AddChild(this.gameObject, this._QuestClosedDialogPrefab);
                if (null == go)
                {
                    return;
                }
                QuestClosedDialog dialog = go.GetComponent<QuestClosedDialog>();
                if (null == dialog)
                {
                    return;
                }
                
                dialog.OnSelect += ( bool _onSelect) =>
                {
                    if ( false == _onSelect )
                    {
                        dialog.Close();
                    }
                };
                dialog.Open ();
            }
        }
    }
}
