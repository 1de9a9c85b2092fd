/*
 * Popup that shows one gacha quest event: its title, its description, a banner image loaded from
 * the web, the magatama price of the single and ten-draw routes, and the time left. Start wires
 * the three buttons once, and their handlers read questGacha when clicked, so SetEventData must
 * supply an event before the buttons are used. A draw request goes out through OnSelectOne or
 * OnSelectTen only when the quest is open and the user holds enough magatama. Otherwise
 * OnQuestClosed or OnMagatamaError fires instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Garberex.UI;
using static Garberex.Connection.Model.QuestTop ;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Utility.NotEditor;
using Garberex.Utility;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Scene.QuestTop
{
    public class GachaQuestDetail : CommonPopWindowBase
    {
        [SerializeField]
        private UILabel _title;
        [SerializeField]
        private UITexture _eventimage;
        [SerializeField]
        private UILabel _description;
        [SerializeField]
        private UILabel _timeLabel;
        [SerializeField]
        private UILabel _oneCount;
        [SerializeField]
        private UILabel _tenCount;
        public UIButton _webViewButton;
        public UIButton _oneButton;
        public UIButton _tenButton;

        /// <summary>
        /// These callbacks start as empty handlers so they can be invoked before the owner
        /// subscribes.
        /// </summary>
        public System.Action<GachaEvent> OnShowWebView = (a) =>{};
        public System.Action<GachaEvent,QuestGachaRoute> OnSelectOne = (a,b) =>{};
        public System.Action<GachaEvent,QuestGachaRoute> OnSelectTen = (a,b)=>{};
        public GachaEvent questGacha{ get; set;}

        public System.Action<GachaEvent> OnMagatamaError = ( a )=>{};
        public System.Action<GachaEvent> OnQuestClosed = ( a )=>{};

        void Start()
        {
            if(_webViewButton)
            {
                EventDelegate.Add(_webViewButton.onClick, () =>
                {
                    OnShowWebView(questGacha);
                });
            }

            if(_oneButton)
            {
                EventDelegate.Add(_oneButton.onClick, () =>
                {
                    // The open check runs before the price check, so a closed quest reports
                    // OnQuestClosed even when the user could not afford the draw.
                    if(questGacha.stage.quests[0].is_open){

                        // Route 0 is the single draw. A price equal to the held magatama is
                        // accepted; for example, 30 held and a price of 30 passes.
                        if(GameDataManager.Instance.User.Magatama >= questGacha.quest_gacha[0].routes[0].magatama_price){
                            OnSelectOne(questGacha,questGacha.quest_gacha[0].routes[0]);
                        }else{
                            OnMagatamaError(questGacha);
                        }

                    }else{
                        OnQuestClosed(questGacha);
                    }
                });
            }

            if(_tenButton)
            {
                EventDelegate.Add(_tenButton.onClick, () =>
                {
                    if(questGacha.stage.quests[0].is_open){

                        // Route 1 is the ten-draw, checked the same way as the single draw and
                        // using the same failure callbacks.
                        if(GameDataManager.Instance.User.Magatama >= questGacha.quest_gacha[0].routes[1].magatama_price){
                            OnSelectTen(questGacha,questGacha.quest_gacha[0].routes[1]);
                        }else{
                            OnMagatamaError(questGacha);
                        }

                    }else{
                        OnQuestClosed(questGacha);
                    }
                });
            }
        }


        /// <summary>
        /// A null target is stored and nothing else is updated. Otherwise the event needs a
        /// quest_gacha entry with at least two routes, because the price labels read routes 0 and
        /// 1. The banner load runs as a coroutine and finishes after this method returns.
        /// </summary>
        public void SetEventData( GachaEvent target )
        {
           questGacha = target;

            if( questGacha != null )
            {
                _title.text = questGacha.stage.name;
                _description.text = questGacha.quest_gacha[0].description;
                _oneCount.text = string.Format( "勾玉{0}個消費", questGacha.quest_gacha[0].routes[0].magatama_price );
                _tenCount.text = string.Format( "勾玉{0}個消費", questGacha.quest_gacha[0].routes[1].magatama_price );
                StartCoroutine( WebLoadTexture( questGacha.quest_gacha[0].main_image ) );

                ShowRemainingTime();
            }
        }
        /// <summary>
        /// Shows only the largest non-zero unit. For remaining_time 3725 seconds, hour is 1, minute
        /// 2 and second 5, so the label shows 1 hour left. For 125 it falls through to minutes and
        /// shows 2. At zero or below, every unit fails its check and the ended text is shown.
        /// </summary>
        private void ShowRemainingTime()
        {
            int hour   = (questGacha.eventData.remaining_time / (60*60));
            int minute = (questGacha.eventData.remaining_time / (60)) % (60);
            int second = questGacha.eventData.remaining_time % (60);

            if( _timeLabel )
            {
                if ( 0 < hour ) _timeLabel.text = string.Format( "残り{0}時間", hour );
                else if ( 0 < minute ) _timeLabel.text = string.Format( "残り{0}分", minute );
                else if ( 0 < second ) _timeLabel.text = string.Format( "残り{0}秒", second );
                else _timeLabel.text = "終了";
            }
        }

        /// <summary>
        /// Downloads the image with the WWW class and waits for it to finish. On error only a
        /// warning is logged, and the current texture stays.
        /// </summary>
        private IEnumerator WebLoadTexture (string url) 
        {
            WWW www = new WWW(url);
            yield return www;
            if(String.IsNullOrEmpty(www.error))
            {
                Texture2D dlImage = www.texture;
                if( dlImage != null )
                {
                    this._eventimage.mainTexture = dlImage;
                }
                
            }
            else
            {
                Debug.LogWarning( "download Failure" );

            }
        }
    }
}
