/*
 * Picks and plays battle voice clips through AudioManager. play turns a character id and VoiceType
 * into a clip name: for ids up to 2 from a fixed name table, otherwise from a per-character base
 * name plus a type suffix. It drops repeats of the types in playeOnceTypeArray by checking a name
 * history that lasts until clearPlayedVoiceHistory. preload loads the asset bundle for one
 * character's base name. The playTokinmaru methods build numbered clip names and play a short
 * timed sequence: a board position at once, a koma type one second later, then a follow-up clip.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Garberex;
using Garberex.Audio;
using Garberex.Const;
using Garberex.Data.Battle;
using Garberex.Utility;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle {
    /// <summary>
    /// 対戦中のボイス管理。
    /// </summary>
    public class BattleVoiceManager : SingletonMonoBehaviour<BattleVoiceManager> {

        #region 型定義

        /// <summary>
        /// ボイスのタイプです。雰囲気が同じものは同じタイプに振り分けておきます。
        /// </summary>
        public enum VoiceType {
            /// <summary>
            /// Lookups are by key, so enum order does not matter. Both name tables list every
            /// member, and a new member needs an entry in both.
            /// </summary>
            失敗,
            惜しい,
            成功,
            必殺技1,
            必殺技2,
            ウラ技,
            プレイヤーみたま被通常ダメージ,
            プレイヤーみたま被クリティカルダメージ,
            /// <summary>
            /// This type shares its clip suffix with the critical damage type in both name tables,
            /// so once either plays, the other is skipped as the same name until the history is
            /// cleared.
            /// </summary>
            プレイヤーみたま気絶,
            //勝利時
            勝利,
            //敗北時
            敗北,
        }
        #endregion

        // ファイル名を使用して、ボイスを再生する。
        private Dictionary<VoiceType, string> voiceType2NameDic = new Dictionary<VoiceType, string>() {
            { VoiceType.失敗,                       "0002" },
            { VoiceType.惜しい,                     "0003" },
            { VoiceType.成功,                       "0001" },
            { VoiceType.必殺技1,                    "0004" },
            { VoiceType.必殺技2,                    "0005" },
            { VoiceType.ウラ技,                     "0006" },
            { VoiceType.プレイヤーみたま被通常ダメージ,     "0008" },
            { VoiceType.プレイヤーみたま被クリティカルダメージ,     "0009" },
            { VoiceType.プレイヤーみたま気絶,            "0009" },
            { VoiceType.勝利,                       "0011" },
            { VoiceType.敗北,                       "0012" },
        };
        // ファイル名を使用して、ときん丸のボイスを再生する。
        private Dictionary<VoiceType, string> voiceType2TokinNameDic = new Dictionary<VoiceType, string>() {
            { VoiceType.失敗,                       "tokinmaru_sys_0014" },
            { VoiceType.惜しい,                     "tokinmaru_sys_0026_b" },
            { VoiceType.成功,                       "Tokinmaru2_Edit_149" },
            { VoiceType.必殺技1,                    "tokinmaru_sys_0027" },
            { VoiceType.必殺技2,                    "tokinmaru_sys_0021" },
            { VoiceType.ウラ技,                     "tokinmaru_sys_0020" },
            { VoiceType.プレイヤーみたま被通常ダメージ,     "tokinmaru_sys_0038" },
            { VoiceType.プレイヤーみたま被クリティカルダメージ,     "tokinmaru_sys_0030" },
            { VoiceType.プレイヤーみたま気絶,            "tokinmaru_sys_0030" },
            { VoiceType.勝利,                       "tokinmaru_sys_0028" },
            { VoiceType.敗北,                       "tokinmaru_sys_0018" },
        };

        // 1戦闘中に 1 度のみ再生するボイスの配列。
        private VoiceType[] playeOnceTypeArray = new VoiceType[] {
            VoiceType.ウラ技,
            VoiceType.プレイヤーみたま被通常ダメージ,
            VoiceType.プレイヤーみたま被クリティカルダメージ,
            VoiceType.プレイヤーみたま気絶,
        };

        // 再生したボイスの名前。
        private List<string> playedVoiceNameList = new List<string>() { Capacity = 8 };

        /// <summary>
        /// 駒の種類ごとのときん丸ボイス番号。
        /// </summary>
        private Dictionary<KomaType, int> komaType2VoiceNumDic = new Dictionary<KomaType, int>() {
            { KomaType.OU,     0130},
            { KomaType.KIN,    0134},
            { KomaType.GIN,    0135},
            { KomaType.KEIMA,  0136},
            { KomaType.KYOUSYA,0137},
            { KomaType.HISYA,  0132},
            { KomaType.KAKU,   0133},
            { KomaType.FU,     0138},
            { KomaType.NARIGIN,0141},
            { KomaType.NARIKEI,0142},
            { KomaType.NARIKYOU,0143},
            { KomaType.RYU,    0139},
            { KomaType.UMA,    0140},
            { KomaType.TOKIN,    0144},
        };

        #region methods


        /// <summary>
        /// 既に再生したボイスを管理している履歴をクリアします。
        /// </summary>
        public void clearPlayedVoiceHistory() {
            // Resets the play-once history; until it runs, types in playeOnceTypeArray stay
            // skipped for clip names already played.
            this.playedVoiceNameList.Clear();
        }
        /// <summary>
        /// 指定したキャラクタのボイスデータのベース名を取得する。
        /// </summary>
        /// <param name="characterId"></param>
        private string getBaseFilename(int characterId) {
            // Accepted ids run from 1 to VOICE_FILENAME.Length - 1. Any other id, including 0,
            // logs an error and falls back to id 1's base name instead of throwing.
            if (characterId < 1 || characterId >= ConstBattle.VOICE_FILENAME.Length) {
                Debug.LogError("キャラクタidに対応したボイスのファイル名の定義がありません。 id: " + characterId);
                characterId = 1;
            }
            return ConstBattle.VOICE_FILENAME[characterId];
        }

        /// <summary>
        /// ボイスタイプとキャラクタId からファイル名を生成する。
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="voiceType"></param>
        private string makeVoiceFilename(int characterId, VoiceType voiceType) {
            // The indexer below throws KeyNotFoundException for a VoiceType missing from
            // voiceType2NameDic.
            string baseName = this.getBaseFilename(characterId);

            // "0001"
            return string.Format("{0}_battle_{1}", baseName, voiceType2NameDic[voiceType]);
        }
        /// <summary>
        /// ときん丸のボイスタイプからファイル名を生成する。
        /// </summary>
        /// <param name="voiceType"></param>
        private string makeTokinVoiceFilename(VoiceType voiceType) {

            // Unlike makeVoiceFilename, a missing type is logged rather than thrown, and play
            // still passes the returned name on.
            if (voiceType2TokinNameDic.ContainsKey(voiceType)) {
                return voiceType2TokinNameDic[voiceType];
            } else {
                Debug.LogError("ときん丸の対応ボイス定義がありません: " + voiceType);
                return string.Empty;
            }
        }

        /// <summary>
        /// ボイスを事前読み込みします。
        /// </summary>
        /// <param name="characterId"></param>
        public void preload(int characterId) {
            // Uses the same base name as play, including the fallback to id 1 for unknown ids.
            string bundlePath = "voice/" + this.getBaseFilename(characterId) + "_battle.unity3d";
            AudioManager.Instance.preloadVoiceBundle(bundlePath);
        }

        /// <summary>
        /// ボイスを再生する。
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="voiceType"></param>
        public void play(int characterId, VoiceType voiceType) {

            // キャラクタId からファイル名を生成。
            string voiceName;
            // Ids 2 and below, including 0 and negatives, use the fixed table and never read the
            // character base name.
            if (characterId <= 2) {
                // ときん丸は id 1, 2
                voiceName = this.makeTokinVoiceFilename(voiceType);
            } else {
                voiceName = this.makeVoiceFilename(characterId, voiceType);
            }

            // 連続再生防止のボイスの場合、スキップチェック。
            if (playeOnceTypeArray.Contains(voiceType)) {
                // The history holds clip names, not types, so the same type for two characters is
                // tracked separately and types sharing a name block each other.
                if (this.playedVoiceNameList.Contains(voiceName)) {
                    Debug.Log("連続再生しないボイスのためスキップします: " + voiceName);
                    return;
                } else {
                    // The name is recorded before playback starts.
                    this.playedVoiceNameList.Add(voiceName);
                }
            }

            // 再生。
            Debug.Log("バトルボイス: " + voiceName);
            // Every play call uses ConstBattle.VOICE_DELAY_TIME; only playTokinmaru callers pass
            // their own delay.
            AudioManager.Instance.playVoice(voiceName, ConstBattle.VOICE_DELAY_TIME);
        }
        #region ときん丸のボイス再生処理
        /// <summary>
        /// 指定した番号に対応するときん丸のボイスを再生する。
        /// </summary>
        /// <param name="num"></param>
        /// <param name="delay"></param>
        public void playTokinmaru(int num, float delay = 0) {
            // Example: num 130 gives tokinmaru2_edit_130; the number is printed without padding.
            string voiceName = "tokinmaru2_edit_" + num;
            Debug.Log("バトルときん丸ボイス: " + voiceName);
            AudioManager.Instance.playVoice(voiceName, delay);
        }
        /// <summary>
        /// 指定した種類の駒を呼ぶときん丸ボイスを再生する。
        /// </summary>
        /// <param name="komaType"></param>
        private void playKomaTokinmaru(KomaType komaType, float delay) {
            if (komaType2VoiceNumDic.ContainsKey(komaType)) {
                // Leading zeros in komaType2VoiceNumDic are plain decimal in C#, so a value
                // written 0130 plays tokinmaru2_edit_130.
                playTokinmaru(komaType2VoiceNumDic[komaType], delay);
            } else {
                // An unknown koma type only logs, and the other clips in the sequence still play.
                Debug.LogError("KomaType に対応するボイスがありません: " + komaType);
            }
        }
        /// <summary>
        /// 指定した座標を呼ぶときん丸ボイスを再生する。
        /// </summary>
        /// <param name="gridPos"></param>
        private void playPositionTokinmaru(GridPosition gridPos, float delay = 0) {
            // Maps a board cell to a clip number: x = 0, y = 0 gives 49 + 72 + 8 = 129, and x = 8,
            // y = 8 gives 49; for x and y from 0 to 8 each cell gets its own number from 49 to
            // 129.
            int num = 49 + (8 - gridPos.x) * 9 + (8 - gridPos.y);
            this.playTokinmaru(num, delay);
        }
        /// <summary>
        /// 敵が駒を打つときんまる音声を再生する
        /// </summary>
        /// <param name="komaInfo"></param>
        /// <param name="isMochigoma"></param>
        public void playDropTokinmaru(KomaInfo komaInfo, bool isMochigoma) {
            
            isMochigoma = false;
        
            // t:駒の種類
            // ↓
            // t:場所
            // ↓
            // t:成った情報
            // ↓
            // t:持ち駒情報
            float delay_1 = 1f;
            // The position plays at delay 0, the koma type at 1 second and the follow-up clip at 2
            // seconds, so the three sound one after another.
            float delay_2 = delay_1 + 1f;
            float delay_3 = delay_1 + 1f;
            playPositionTokinmaru(komaInfo.position);
            if (komaInfo.canNari) {
                // If koma_type is a key of KomaNariReverseDic, the koma it maps to is named and
                // clip 151 follows; otherwise koma_type itself is named and clip 152 follows.
                if (!ConstKoma.KomaNariReverseDic.ContainsKey(komaInfo.koma_type)) {
                    playKomaTokinmaru(komaInfo.koma_type, delay_1);
                    playTokinmaru(152, delay_2);
                } else {
                    playKomaTokinmaru(ConstKoma.KomaNariReverseDic[komaInfo.koma_type], delay_1);
                    playTokinmaru(151, delay_2);
                }
            } else {
                playKomaTokinmaru(komaInfo.koma_type, delay_1);
                if (isMochigoma) {
                    playTokinmaru(150, delay_3);
                }
            }
        }
        #endregion

        #endregion
    }
}
