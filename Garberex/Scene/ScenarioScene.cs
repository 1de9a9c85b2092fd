/*
 * Plays one Utage scenario and then hands control to the battle scene. Start reads the SceneParam
 * held by SceneLoader, waits for the engine to load, gives it the player name and the "SC" label,
 * starts it and copies the audio volumes. A frame later it sets isReady for the loader. After
 * didAppear, main polls until the scenario ends and loads BattleScene with the same parameter
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Garberex.Utility;
using Garberex.Audio;

namespace Garberex.Scene
{
	public class ScenarioScene : SceneRoot <ScenarioScene>
	{
		/// <summary>
		/// Extends the battle parameter, so one object can travel from here on to BattleScene.
		/// </summary>
		public class SceneParam : BattleScene.SceneParam
		{
			public int adventure_id = 0;

			public string ScenarioName
			{
				get
				{
					// adventure_id 12 gives "SC12"; the default gives "SC0".
					return "SC" + adventure_id;
				}
			}
		}
		public Utage.AdvEngine engine;
		public Utage.UguiNovelText titleLabel;
		
		bool isTest = false;
		//============================================================================================
		// setup
		//============================================================================================
		// Use this for initialization
		IEnumerator Start ()
		{
			// シナリオ名
			string scenario_name = null;
			if(null != SingletonMonoBehaviour<SceneLoader>.Instance && null != SingletonMonoBehaviour<SceneLoader>.Instance.sceneParam)
			{
				SceneParam sceneParam = SingletonMonoBehaviour<SceneLoader>.Instance.sceneParam as SceneParam;
				if(null != sceneParam && !string.IsNullOrEmpty(sceneParam.ScenarioName))
				{
					scenario_name = sceneParam.ScenarioName;
				}
			}
			while(engine.IsLoading)
			{
				yield return 0;
			}
			
			// 主人公名
			string user_name = SingletonMonoBehaviourAuto<GameDataManager>.Instance.User.name;
			if(null == user_name || user_name == string.Empty)
			{
				user_name = "???";
			}
			
			// 主人公名をセットする
			engine.Param.TrySetParameter("user_name", user_name);
			
			// シナリオ名をセットする
			engine.StartScenarioLabel = scenario_name;
			
			// enableへの変更をした直後だとStart()に入ることが出来ないため、enableを行ったフレームの最後で一旦StartGameの 命令だけ行う。
			engine.StartGame();
			
			// ウィンドウを表示する
			engine.UiManager.ShowMessageWindow();
			
			// 音楽関係
			if(engine.SoundManager != null && SingletonMonoBehaviour<AudioManager>.Instance != null)
			{
				engine.SoundManager.BgmVolume = SingletonMonoBehaviour<AudioManager>.Instance.bgmVolume;
				engine.SoundManager.SeVolume = SingletonMonoBehaviour<AudioManager>.Instance.seVolume;
				engine.SoundManager.VoiceVolume = SingletonMonoBehaviour<AudioManager>.Instance.voiceVolume;
			}
			
			yield return 0;
			// The SceneRoot setter resets the panel history, and SceneLoader waits on this flag
			// before calling willAppear.
			this.isReady = true;
		}
		
		public override void willAppear()
		{
		}
		public override void didAppear()
		{
			this.StartCoroutine(this.main());
		}
		
		void Update ()
		{
		}
		//============================================================================================
		// methods
		//============================================================================================
		IEnumerator main ()
		{
			// !engine is Unity's object check, so a missing or destroyed engine keeps the loop
			// waiting; the one-second poll can delay the next load by up to a second.
			while(!engine || !engine.IsEndScenario)
			{
				yield return new WaitForSeconds(1);
			}
			
			if(SingletonMonoBehaviour<SceneLoader>.Instance)
			{
				if(isTest)
				{
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("ScenarioTestScene", SceneLoader.TransitType.BlackSlide);
				}
				else
				{
					
					// sceneParam is the inherited property that SceneLoader set, so the battle
					// gets the object this scene was loaded with.
					SingletonMonoBehaviour<SceneLoader>.Instance.loadScene("BattleScene", sceneParam, SceneLoader.TransitType.BlackSlide);
				}
			}
		}
		
		//------------------------------------------------------------
		// Advのイベント送信
		//------------------------------------------------------------
		private void OnDoCommand(Utage.AdvCommandSendMessage command) {
			// Only "AreaName" is handled; its second argument becomes the title text, and other
			// commands are ignored.
			if(command.Name == "AreaName")
			{
				titleLabel.text = command.Arg2;
			}
		}
		private void OnWait(Utage.AdvCommandSendMessage command) {
		}
	}
}
