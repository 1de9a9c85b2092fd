/*
 * Once AssetBundleManager reports ready, loads the QuestStartEdited text asset from Resources and
 * parses it with Json.NET into the questStart field. It then writes that field back as
 * QuestStartUpdated.json. The write goes under Assets/Resources relative to the process's working
 * directory. makeQuestStartTemplate builds and writes a minimal QuestStart through the same field.
 * The asset-bundle coroutines load one clip by name, all clips of a bundle, or a named subset.
 * None of these is started from Start.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Garberex.Utility;
using Garberex.Connection.Model;
using Garberex.Connection.Model.Common;
using Garberex.Const;

namespace Garberex.Scene
{
    /// <summary>
    /// 初期画面(テストシーン)
    /// </summary>
    public class TestBattleDataScene : SceneRoot<TestBattleDataScene>
    {
        /// <summary>
        /// Shared result: the loader and the template builder fill it, and writeToResourcesAsJson
        /// serializes it.
        /// </summary>
        QuestStart questStart;

        private IEnumerator Start()
        {
            while (!AssetBundleManager.Instance.isReady)
			{
				yield return null;
			}

            StartCoroutine(updateEdited());
        }

        private IEnumerator updateEdited()
        {
            // The load must finish first, because questStart is only assigned at the end of that
            // coroutine.
            yield return StartCoroutine(loadQuestStartJsonCR("QuestStartEdited"));

            writeToResourcesAsJson<QuestStart>(questStart, "QuestStartUpdated.json");
            Debug.Log("ok");
        }

        private void writeToResourcesAsJson<T>(T data, string filename)
        {
            string json = JsonConvert.SerializeObject(data);

            // The path is built from Environment.CurrentDirectory, so the file lands in the
            // project's Assets/Resources only when that is the working directory; the folder must
            // already exist, and CreateText replaces an existing file.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.CurrentDirectory, "Assets"), "Resources"), filename));
            using (System.IO.StreamWriter sw = fileInfo.CreateText())
            {
                sw.Write(json);
            }
        }

        private IEnumerator loadQuestStartJsonCR(string filename)
        {
            // Resources names omit the extension; progress is logged each frame until the request
            // is done.
            ResourceRequest resReq = Resources.LoadAsync<TextAsset>(filename);

            while (!resReq.isDone)
            {
                Debug.Log("Loading progress:" + resReq.progress);
                yield return null;
            }

            // The asset must exist as a TextAsset; otherwise the as-cast gives null and reading
            // ta.text throws.
            TextAsset ta = resReq.asset as TextAsset;

            questStart = JsonConvert.DeserializeObject<QuestStart>(ta.text);
        }

        /// <summary>
        /// Builds one round with one enemy and a helper whose leader mitama is also the only party
        /// member at pos 1. It then writes the result as QuestStartTemplate.json.
        /// </summary>
        private void makeQuestStartTemplate()
        {
            questStart = new QuestStart();

            QuestStart.Round round1 = new QuestStart.Round();
            round1.num = 1;
            QuestEnemy enemy1 = new QuestEnemy();
            enemy1.id = 1;
            enemy1.name = "敵名前";
            enemy1.attr = ConstCommon.AttrType.Sin;
            enemy1.hp = 100;
            enemy1.attack = 100;
            enemy1.defense = 100;
            enemy1.critical = 1.0f;
            enemy1.evasion = 1.0f;
            enemy1.specific = new QuestEnemySpecific();
            enemy1.specific.id = 0;
            enemy1.specific.name = "特性名";
            enemy1.specific.description = "特性説明";

            round1.enemies = new QuestEnemy[] { enemy1 };

            questStart.rounds = new QuestStart.Round[] { round1 };

            questStart.user = new User();

            questStart.helper = new Garberex.Connection.Model.Common.Friend();
            questStart.helper.id = 2;
            questStart.helper.name = "ユーザー名";
            questStart.helper.is_friend = true;
            questStart.helper.achievement = new Achievement();
            questStart.helper.last_logged_in = "2015-09-28 12:23:56";

            questStart.helper.leader = new Garberex.Connection.Model.Common.Friend.Leader();
            questStart.helper.leader.mitama = new UserMitama();
            questStart.helper.leader.mitama.id = 1;
            questStart.helper.leader.mitama.user_id = 1;
            questStart.helper.leader.mitama.mitama_id = 1;
            questStart.helper.leader.mitama.mitama = new Mitama();
            questStart.helper.leader.mitama.mitama.id = 1;
            questStart.helper.leader.mitama.mitama.item_id = 1;
            questStart.helper.leader.mitama.mitama.name = "みたま名";
            questStart.helper.leader.mitama.mitama.attr = ConstCommon.AttrType.Sin;
            questStart.helper.leader.mitama.mitama.rank = "S";
            questStart.helper.leader.mitama.mitama.max_level = 99;
            questStart.helper.leader.mitama.skill1 = new MitamaSkill();
            questStart.helper.leader.mitama.skill2 = new MitamaSkill();
            questStart.helper.leader.mitama.mitama.side_skill_id = 0;


            questStart.party = new Party();
            questStart.party.id = 1;
            questStart.party.num = 1;

            Party.Member member = new Party.Member();
            member.pos = 1;
            // This is the same UserMitama object as the helper's leader; Json.NET by default
            // writes it out in full in both places.
            member.mitama = questStart.helper.leader.mitama;
            questStart.party.members = new Party.Member[] { member };

            questStart.start_round = 1;
            questStart.quest_token = "quest_token";

            writeToResourcesAsJson<QuestStart>(questStart, "QuestStartTemplate.json");
            
        }

        private IEnumerator testAssetBundle()
        {
            while (!AssetBundleManager.Instance.isReady)
			{
				yield return 0;
			}

			// Lists the names in se.unity3d and loads the first one as an AudioClip, so the bundle
			// must contain at least one asset.
			AssetBundleGetAllAssetNamesOperation assetBundleRequest = AssetBundleManager.GetAllAssetNamesAsync("se.unity3d");
            yield return StartCoroutine(assetBundleRequest);
            string[] assetNameArray = assetBundleRequest.GetAllAssetNames();
			Debug.Log(assetNameArray);
			AssetBundleLoadAssetOperation audioClipRequest = AssetBundleManager.LoadAssetAsync("se.unity3d", assetNameArray[0], typeof(AudioClip));
			yield return StartCoroutine(audioClipRequest);
			AudioClip audioClip = audioClipRequest.GetAsset<AudioClip>();
			Debug.Log(audioClip);
        }

        private IEnumerator testAssetBundleOne()
        {
            // The callback receives the loaded asset; this coroutine yields once and does not wait
            // for that callback.
            Utility.SingletonMonoBehaviour<AssetBundleManager>.Instance.loadOneAsset("se.unity3d", "027enemy_attack", typeof(AudioClip),
                (string assetName, AssetBundleLoadAssetOperation operation) => {
                    AudioClip audioClip = operation.GetAsset<AudioClip>();
                    Debug.Log(audioClip);
                });

            yield return null;
        }

        private IEnumerator testAssetBundleAll()
        {
            Dictionary<string, AudioClip> audioDic = new Dictionary<string, AudioClip>();

            yield return StartCoroutine(Utility.SingletonMonoBehaviour<AssetBundleManager>.Instance.loadAllAssetsCR("se.unity3d", audioDic));

            // The dictionary indexer throws if loadAllAssetsCR did not add this key.
            Debug.Log(audioDic["027enemy_attack"]);
        }

        private IEnumerator testAssetBundleArray()
        {
            Dictionary<string, AudioClip> audioDic = new Dictionary<string, AudioClip>();

            string[] assetNameArray = new string[] { "026party_attack", "027enemy_attack", "202player_attack" };
            // Only the three listed names are requested into audioDic.
            yield return StartCoroutine(Utility.SingletonMonoBehaviour<AssetBundleManager>.Instance.loadAssetsCR("se.unity3d", assetNameArray, audioDic));

            Debug.Log(audioDic["202player_attack"]);
        }
    }
}
