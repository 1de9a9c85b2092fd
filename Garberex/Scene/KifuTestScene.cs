/*
 * Test scene that lets the board play through every move by itself. It sets up DOTween, shows the
 * stored version text and mutes game audio. It then waits frame by frame until the movement
 * manager is ready and gives its movement tables to the virtual board. Finally it switches the
 * battle config into kifu-generating mode and starts the board's automation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Garberex.Utility;
using Garberex.Data.Battle;
using Garberex.Battle;
using Garberex.Audio;
using DG.Tweening;

namespace Garberex.Scene
{   
    public class KifuTestScene : SceneRoot<KifuTestScene>
    {
        [SerializeField] Garberex.Battle.Onboard.VirtualBoard virtualBoard;
        [SerializeField] UILabel labelDate;

        IEnumerator Start()
        {
            DOTween.Init(true, false, LogBehaviour.ErrorsOnly);

            var versionManager = new Garberex.Utility.VersionManager();
            labelDate.text = versionManager.loadVersion();

            //ゲーム内のサウンドを切る
            AudioManager.Instance.isDisabled = true;

            //念のために待機
            while (!KomaMovementManager.Instance.isReady)
            {
                yield return null;
            }

            virtualBoard.komaMovementDic = KomaMovementManager.Instance.komaMovementDic;
            virtualBoard.komaMovementArray = KomaMovementManager.Instance.komaMovementArray;

            //"全手順生成"モードに設定
            BattleConfig.isGeneratingKifu = true;

            //ゲーム開始
            //ボードが全手順回し始める
            virtualBoard.automation.onClickTsumeMode();
            
            // Set last, only after the board has its movement tables and its automation has
            // started.
            isReady = true;
        }
    }
}
