/*
 * Plays BGM, jingles, SE and voices as a singleton that survives scene loads. Start loads the
 * saved AudioPreference and adds 16 pooled AudioSources. It then starts init, which waits until
 * the AssetBundleManager singleton exists and is ready, marks the manager initialised and preloads
 * the whole SE bundle. BGM clips come from getReadyForBGM's cache or are loaded on demand from
 * per-file bundles. Jingles pause BGM through pauseBGM and resume it through resumeBGM. SE and
 * voice share the round-robin source pool and a list of names already played this frame, which
 * Update clears. Volumes are preference values times fixed multipliers, and the mute setters
 * persist changes through PersistentData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Garberex.Utility;
using NotEditor = Garberex.Utility.NotEditor;

namespace Garberex.Audio
{
    /// <summary>
    /// BGMやSEの管理
    /// AudioListener が必須なので AudioManager が作られる時、ほかの場所で AudioListener は作らない
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    [RequireComponent(typeof(AudioListener))]
    [RequireComponent(typeof(AudioSource))]

    public class AudioManager : SingletonMonoBehaviour<AudioManager>
    {
        /// <summary>
        /// This is the file name passed to PersistentData.Save and Load for the audio preferences.
        /// </summary>
        const string SAVE_FILENAME = "AudioPreference.dat";

        /// <summary>
        /// When true, the play, pause, resume, stop and fade entry points return at once;
        /// stopAllSE, stopVoice, getReadyForBGM and preloadVoiceBundle do not check it.
        /// </summary>
        public bool isDisabled = false;

        public bool isInitted { get; private set; }
        /// <summary>
        /// isReady needs both flags. isReadyForBGM becomes true in init, drops to false while
        /// loadBGM runs, and returns to true when it ends.
        /// </summary>
        public bool isReadyForSE { get; private set; }
        public bool isReadyForBGM { get; private set; }
        public bool isReady { get { return isReadyForSE && isReadyForBGM; } }

        //BGM や SE の音割れを防ぐ乗数
        const float BGM_MULTIPLIER = 0.4f;
        /// <summary>
        /// With the default preference volumes of 1.0, the effective BGM volume is 0.4, SE 0.3 and
        /// voice 1.0.
        /// </summary>
        const float SE_MULTIPLIER = 0.3f;
        const float VOICE_MULTIPLIER = 1f;

        enum StateForBGM
        {
            Stop = 0,
            Playing,
            Fading,
        }

        /// <summary>
        /// This is the BGM state that pauseBGM, resumeBGM, fadeOutBGM and the fade coroutine check
        /// and update.
        /// </summary>
        StateForBGM bgmState = StateForBGM.Stop;

        /// <summary>
        /// The field is null until loadSetting runs in Start; the mute and volume properties
        /// dereference it, so they must not be read earlier.
        /// </summary>
        AudioPreference preference;

        [SerializeField]
        AudioSource bgmSource;
        //SEは同時に鳴るかも知れないので複数準備しますが、インスペクタで登録するのでは大変なので動的に作ります

        [SerializeField]
        AudioSource jingleSource;

        /// <summary>
        /// These are read by fadeOutCR. The progress is in seconds of Time.deltaTime, so it
        /// advances with timeScale.
        /// </summary>
        float fadeoutDuration;
        float fadeoutProgress;

        /// <summary>
        /// Replaced with a fresh dictionary each time getReadyForBGM runs.
        /// </summary>
        Dictionary<string, AudioClip> bgmCacheDic = new Dictionary<string, AudioClip>();

        /// <summary>
        /// This is set only when pauseBGM finds BGM playing, and resumeBGM does nothing unless it
        /// is set.
        /// </summary>
        bool isBgmPaused = false;
        /// <summary>
        /// The handle lets stopFadeOut cancel a running fade before new music starts or BGM is
        /// stopped.
        /// </summary>
        Coroutine fadeOutCoroutine;
        /// <summary>
        /// This is filled by loadSE and by on-demand loads in playSECR. playSE lowercases names, so
        /// lookups use lowercase keys.
        /// </summary>
        Dictionary<string, AudioClip> seCacheDic = new Dictionary<string, AudioClip>();

        /// <summary>
        /// This is the pool source most recently given to a voice; stopVoice stops it and clears
        /// the reference.
        /// </summary>
        AudioSource voiceAudioSource;
        Dictionary<string, AudioClip> voiceCacheDic = new Dictionary<string, AudioClip>();

        /// <summary>
        /// These sources are created in Start, and SE and voice both draw from them.
        /// </summary>
        List<AudioSource> seAudioSourceList = new List<AudioSource>();

        /// <summary>
        /// seCounter is the next pool index to use. It wraps at maxSECounter, so with 16 sources
        /// the 17th play reuses the first.
        /// </summary>
        int seCounter = 0;
        int maxSECounter = 16;

        /// <summary>
        /// While true, playVoiceCR waits, so a voice is not loaded on its own while its whole
        /// bundle is being preloaded.
        /// </summary>
        bool isVoicePreloading = false;

        public bool isBgmMute
        {
            get { return preference.isBgmMute; }
            set
            {
                // Setting the same value is a no-op and does not save. A change is saved and
                // applied at once to the playing BGM.
                if (value == preference.isBgmMute) { return; }
                preference.isBgmMute = value;
                saveSetting();
                bgmSource.volume = bgmVolume;
            }
        }

        public bool isSeMute
        {
            get { return preference.isSeMute; }
            set
            {
                // Only the preference is saved here; sources already playing keep their volume,
                // and later SE and voices read seVolume or voiceVolume when they start.
                if (value == preference.isSeMute) { return; }
                preference.isSeMute = value;
                saveSetting();
            }
        }

        public float bgmVolume
        {
            get
            {
                // Muting gives 0, otherwise the volume is scaled. Example: a bgmVolume of 0.5
                // gives 0.5 × 0.4 = 0.2.
                if (preference.isBgmMute)
                {
                    return 0;
                }
                else
                {
                    return preference.bgmVolume * BGM_MULTIPLIER;
                }
            }
        }

        public float seVolume
        {
            get
            {
                if (preference.isSeMute)
                {
                    return 0;
                }
                else
                {
                    return preference.seVolume * SE_MULTIPLIER;
                }
            }
        }

        public float voiceVolume
        {
            get
            {
                // Voice follows the SE mute flag and SE volume with its own multiplier. Example: a
                // seVolume of 0.5 gives 0.5 for voice, while SE plays at 0.15.
                if (preference.isSeMute)
                {
                    return 0;
                }
                else
                {
                    return preference.seVolume * VOICE_MULTIPLIER;
                }
            }
        }


        //------------------------------------------------------
        // Unity標準
        //------------------------------------------------------
        public override void Awake()
        {
            // base.Awake runs first to set up the singleton; DontDestroyOnLoad then keeps the
            // object and its pooled sources across scene changes.
            base.Awake();
            DontDestroyOnLoad(gameObject);
        }

        void Start()
        {
            NotEditor.Debug.Log("AudioManager.Start ()");

            // This must run before anything reads preference, including the volume properties used
            // when playing.
            loadSetting();

            // BGM loops until it is stopped, paused or faded out.
            bgmSource.loop = true;

            // The pool sources are added to this same GameObject, next to the required AudioSource
            // and AudioListener.
            for (int i = 0; i < maxSECounter; i++)
            {
                AudioSource audio_source = gameObject.AddComponent<AudioSource>();
                seAudioSourceList.Add(audio_source);
            }

            // init runs as a coroutine because it polls the AssetBundleManager frame by frame.
            StartCoroutine(init());
        }

        IEnumerator init()
        {
            // Both waits check once per frame. The first covers the singleton not being created
            // yet; the second waits for its isReady.
            while(SingletonMonoBehaviour<AssetBundleManager>.Instance == null)
            {
                yield return null;
            }
            while(!SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady)
            {
                yield return null;
            }

            isInitted = true;

            // BGM is flagged ready with nothing preloaded, because playBGMCR can load uncached
            // tracks on demand.
            isReadyForBGM = true;
            // The SE preload is started but not awaited, so isReadyForSE becomes true later than
            // isInitted.
            StartCoroutine(loadSE());
        }

        /// <summary>
        /// This holds the SE and voice names started in the current frame, so each name plays at
        /// most once per frame.
        /// </summary>
        List<string> playedSeList = new List<string>(8);

        void Update()
        {
            // Clearing it every frame lets the same name play again on the next frame.
            playedSeList.Clear();
        }

        //--------------------------------------------------------------------------
        // リソース管理
        //--------------------------------------------------------------------------

        //BGMは全部と状態管理は難しいような気も……

        //効果音は全部読んでおく
        IEnumerator loadSE()
        {
            // This only logs; the method goes on and loads the SE bundle again.
            if (isReadyForSE)
            {
                NotEditor.Debug.Log("既に SE の準備は完了しています");
            }

            while(!SingletonMonoBehaviour<AssetBundleManager>.Instance.isReady)
            {
                yield return null;
            }

            //ロード時間を計る
            var start_time = Time.unscaledTime;

            // Every AudioClip in "se.unity3d" is loaded into seCacheDic, with no completion
            // callback.
            yield return StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance.loadAllAssetsCR<AudioClip>("se.unity3d", seCacheDic, null));

            // The timing uses unscaledTime, so the logged load time is not affected by timeScale.
            var loadingTime = Time.unscaledTime - start_time;
            NotEditor.Debug.Log("SE Loading Time: " + loadingTime);

            isReadyForSE = true;

            NotEditor.Debug.Log("AudioManager.isReadyForSE");
        }

        /// <summary>
        /// BGMを読み込んでおく
        /// </summary>
        /// <param name="bgmFilenames"></param>
        public void getReadyForBGM(params string[] bgmFilenames)
        {
            // This is fire-and-forget; callers can poll isReadyForBGM to know when loading is
            // done.
            StartCoroutine(loadBGM(bgmFilenames));
        }

        IEnumerator loadBGM(string[] bgmFilenames)
        {
            // The flag stays false for the whole load, so isReady reports false until every listed
            // file has been tried.
            isReadyForBGM = false;

            // 新しく作り直す
            bgmCacheDic = new Dictionary<string, AudioClip>();

            foreach (var bgmFilename in bgmFilenames)
            {
                // BGM を読み込んでおく

                if (string.IsNullOrEmpty(bgmFilename))
                {
                    NotEditor.Debug.LogError("BGM ファイル名が指定されていません");
                    continue;
                }

                // The extension and folders are stripped, so "bgm/title.ogg" loads asset "title"
                // from bundle "assets/bundle/sound/bgm/title.unity3d".
                string filename = System.IO.Path.GetFileNameWithoutExtension(bgmFilename);

                // assetBundleName はアセットバンドル名を指定します

                AssetBundleLoadAssetOperation audioClipRequest = AssetBundleManager.LoadAssetAsync("assets/bundle/sound/bgm/" + filename + ".unity3d", filename, typeof(AudioClip));
                if (audioClipRequest == null)
                {
                    NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null");
                    continue;
                }
                // The coroutine waits for the asset load operation before reading the clip.
                yield return StartCoroutine(audioClipRequest);

                AudioClip audioClip = audioClipRequest.GetAsset<AudioClip>();

                if (audioClip == null)
                {
                    NotEditor.Debug.LogWarning("BGMを読み込めませんでした: " + filename);
                    continue;
                }

                // If a name is listed twice, the later clip replaces the earlier one.
                if (bgmCacheDic.ContainsKey(filename))
                {
                    bgmCacheDic[filename] = audioClip;
                }
                else
                {
                    bgmCacheDic.Add(filename, audioClip);
                }
            }

            // The flag is set even if some files failed; those are only logged and left out of the
            // cache.
            isReadyForBGM = true;

            NotEditor.Debug.Log("AudioManager.isReadyForBGM");
        }

        //--------------------------------------------------------------------------

        //--------------------------------------------------------------------------
        // BGM
        //--------------------------------------------------------------------------
        /// <summary>
        /// BGM を再生します
        /// </summary>
        /// <param name="filename"></param>
        public void playBGM(string filename)
        {
            if (isDisabled) { return; }

            // All validation happens inside the coroutine, so this returns before anything plays.
            StartCoroutine(playBGMCR(filename));
        }

        // 実際に再生するCoroutine
        // これを呼ぶ時には、すでに loadBGM で読み込みが完了していることが前提
        IEnumerator playBGMCR(string filename)
        {
            if (string.IsNullOrEmpty(filename))
            {
                NotEditor.Debug.LogError("BGM ファイル名が指定されていません");
                yield break;
            }

            //ここより前のチェックのため、 playBGMCR を直接呼ぶことはできない
            filename = System.IO.Path.GetFileNameWithoutExtension(filename);


            // Clip names are compared without extensions, so calling playBGM("title.ogg") while
            // "title" is playing does not restart it.
            if (bgmSource.clip != null &&
                bgmSource.clip.name == filename &&
                bgmSource.isPlaying)
            {
                yield break;
            }

            // Stopping the current track, clearing the pause flag and cancelling any fade keep an
            // earlier fade from stopping or lowering the new track.
            bgmSource.Stop();
            isBgmPaused = false;
            stopFadeOut();

            if (bgmCacheDic.ContainsKey(filename))
            {
                bgmSource.clip = bgmCacheDic[filename];
                bgmSource.Play();
                // 今読み込もうとしているBGMはキャッシュにあるので、成功
            }
            else
            {
                NotEditor.Debug.Log("BGMを読み込みます: " + filename);
                // On-demand loads use the same bundle naming as loadBGM, but the clip is not added
                // to bgmCacheDic, so the next play of it loads again.
                AssetBundleLoadAssetOperation audioClipRequest = AssetBundleManager.LoadAssetAsync("assets/bundle/sound/bgm/" + filename + ".unity3d", filename, typeof(AudioClip));
                if (audioClipRequest == null)
                {
                    NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null");
                    yield break;
                }
                yield return StartCoroutine(audioClipRequest);

                AudioClip audioClip = audioClipRequest.GetAsset<AudioClip>();

                // If the load fails, bgmSource has already been stopped, so nothing plays and
                // bgmState keeps its previous value.
                if (audioClip == null)
                {
                    NotEditor.Debug.LogWarning("BGMを読み込めませんでした: " + filename);
                    yield break;
                }

                bgmSource.clip = audioClip;
            }

            // The volume is reset because a fade may have left it low, and a mute change since
            // then must apply.
            bgmSource.volume = bgmVolume;
            bgmSource.Play();
            bgmState = StateForBGM.Playing;
        }

        public void pauseBGM()
        {
            if (isDisabled) { return; }

            // The pause flag is set only if BGM was Playing. The state becomes Stop in every case,
            // so fadeOutBGM after a pause only logs a warning.
            if (bgmState == StateForBGM.Playing) { isBgmPaused = true; }
            bgmSource.Pause();
            bgmState = StateForBGM.Stop;
        }

        public void resumeBGM()
        {
            if (isDisabled) { return; }

            // Only music paused by pauseBGM is resumed, and the state goes back to Playing.
            if (!isBgmPaused) { return; }
            // Resuming continues from the paused position, because the source was paused rather
            // than stopped.
            isBgmPaused = false;
            bgmSource.Play();
            bgmState = StateForBGM.Playing;
        }

        void stopFadeOut()
        {
            // The handle is nulled so a second call does nothing.
            if (fadeOutCoroutine != null)
            {
                StopCoroutine(fadeOutCoroutine);
                fadeOutCoroutine = null;
            }
        }

        public void stopBGM()
        {
            if (isDisabled) { return; }

            // Stop clears the pause flag, so resumeBGM or a jingle ending will not restart this
            // music.
            bgmSource.Stop();
            isBgmPaused = false;
            stopFadeOut();
            bgmState = StateForBGM.Stop;
        }

        // 指定時間だけかけてフェードアウト
        public void fadeOutBGM(float duration)
        {
            if (isDisabled) { return; }

            // A fade is rejected unless BGM is Playing; a second fade while one is running is also
            // rejected.
            if (bgmState == StateForBGM.Stop)
            {
                NotEditor.Debug.LogWarning("BGM フェードアウト指示がきましたが、そもそも再生していません");
                return;
            }
            if (bgmState == StateForBGM.Fading)
            {
                NotEditor.Debug.LogWarning("BGMフェードアウト指示が来ましたが、既にフェードアウト中です");
                return;
            }

            // The duration is in seconds and is read by fadeOutCR on every frame.
            fadeoutDuration = duration;
            bgmState = StateForBGM.Fading;

            fadeOutCoroutine = StartCoroutine(fadeOutCR());
        }

        // フェードアウトの実体
        IEnumerator fadeOutCR()
        {
            fadeoutProgress = 0;
            while (true)
            {
                // The fade is linear from the current bgmVolume. Example: at volume 0.4 with a 2 s
                // duration, after 1 s the volume is 0.4 × (1 − 0.5) = 0.2.
                fadeoutProgress += Time.deltaTime;
                var targetVolume = bgmVolume * (1 - fadeoutProgress / fadeoutDuration);

                // At the end the source is stopped rather than set to zero. A duration of 0 stops
                // it on the first frame, and the volume is restored by the next playBGMCR.
                if (fadeoutProgress >= fadeoutDuration)
                {
                    targetVolume = 0;
                    bgmState = StateForBGM.Stop;
                    bgmSource.Stop();
                    yield break;
                }

                bgmSource.volume = targetVolume;

                yield return null;
            }
        }

        //--------------------------------------------------------------------------
        // Jingle
        //--------------------------------------------------------------------------
        /// <summary>
        /// ジングルを再生します
        /// jingleSource が再生終了になるまでは bgmSource が待機状態となります
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="isBgmResumeEnabled"></param>
        public void playJingle(string filename, bool isBgmResumeEnabled = true)
        {
            if (isDisabled) { return; }

            // This is fire-and-forget; the BGM pause and resume happen inside the coroutine.
            StartCoroutine(playJingleCR(filename, isBgmResumeEnabled));
        }

        IEnumerator playJingleCR(string filename, bool isBgmResumeEnabled)
        {
            // bgmSource を止め、 jingleSource を再生し、終了を待って、 resume する

            AssetBundleLoadAssetOperation audioClipRequest = AssetBundleManager.LoadAssetAsync("assets/bundle/sound/jingle/" + filename + ".unity3d", filename, typeof(AudioClip));
            // The jingle bundle is "assets/bundle/sound/jingle/<filename>.unity3d" and the asset
            // name is filename as given, with no extension stripping.
            if (audioClipRequest == null)
            {
                NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null");
                yield break;
            }
            yield return StartCoroutine(audioClipRequest);

            AudioClip audioClip = audioClipRequest.GetAsset<AudioClip>();

            if (audioClip == null)
            {
                NotEditor.Debug.LogWarning("Jingle を読み込めませんでした: " + filename);
                yield break;
            }

            // BGM is paused only after the jingle loaded, so a failed load leaves the music
            // playing.
            pauseBGM();

            jingleSource.clip = audioClip;
            jingleSource.loop = false;
            // Jingles use the BGM volume, so BGM mute also silences them.
            jingleSource.volume = bgmVolume;
            jingleSource.Play();

            // The coroutine polls each frame until the jingle finishes or is stopped.
            while (jingleSource.isPlaying)
            {
                yield return null;
            }

            // resumeBGM restarts the music only if pauseBGM had found it playing.
            if (isBgmResumeEnabled)
            {
                resumeBGM();
            }
        }

        //--------------------------------------------------------------------------
        // SE
        //--------------------------------------------------------------------------
        /// <summary>
        /// SE を再生します
        /// </summary>
        /// <param name="name"></param>
        public void playSE(string name,float delayTime = 0)
        {
            if (isDisabled) { return; }

            // Names are matched case-insensitively by lowercasing them, so "Click" and "click" are
            // the same SE; a null name throws here.
            name = name.ToLower();

            // A second request for the same SE in one frame is dropped, which avoids stacking
            // identical sounds.
            if (playedSeList.Contains(name))
            {
                return;
            }

            playedSeList.Add(name);

            StartCoroutine(playSECR(name,delayTime));
        }

        //実際に再生するCoroutine
        IEnumerator playSECR(string name,float delayTime)
        {
            // A name missing from the preloaded bundle, for example one requested before loadSE
            // finished, is loaded alone from "se.unity3d" and cached.
            if (!seCacheDic.ContainsKey(name))
            {
                NotEditor.Debug.Log("SEを読み込みます: " + name);
                AssetBundleLoadAssetOperation audioClipRequest = AssetBundleManager.LoadAssetAsync("se.unity3d", name, typeof(AudioClip));
                if (audioClipRequest == null)
                {
                    NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null: " + name);
                    yield break;
                }
                yield return StartCoroutine(audioClipRequest);

                AudioClip audioClip = audioClipRequest.GetAsset<AudioClip>();

                if (audioClip == null)
                {
                    NotEditor.Debug.LogWarning("SEを読み込めませんでした: " + name);
                    yield break;
                }

                seCacheDic.Add(name, audioClip);
            }

            //再生に一回も選ばれていない、もっとも古い AudioSource を持ってくる
            AudioSource audioSource = seAudioSourceList[seCounter];
            // Sources are taken round-robin regardless of whether they are still playing, so a
            // long sound can be cut off once 16 newer sounds have started.
            audioSource.volume = seVolume;

            seCounter++;
            // The counter wraps, for example 15 becomes 16 and then 0.
            seCounter %= maxSECounter;

            // Any sound still on the reused source is stopped before the new clip starts after
            // delayTime seconds.
            audioSource.Stop();
            audioSource.clip = seCacheDic[name];
            audioSource.PlayDelayed(delayTime);
        }

        /// <summary>
        /// すべての SE を止める
        /// </summary>
        public void stopAllSE()
        {
            // The pool is shared, so this also stops any voice playing on it. The check on s skips
            // sources that have been destroyed.
            foreach (AudioSource s in seAudioSourceList)
            {
                if (s && s.isPlaying)
                {
                    s.Stop();
                }
            }
        }

        //--------------------------------------------------------------------------
        // Voice
        //  発声
        //--------------------------------------------------------------------------
        /// <summary>
        /// 再生中のボイスを停止します
        /// </summary>
        public void stopVoice()
        {
            // Unity's bool conversion is false for a destroyed source. The reference is cleared
            // either way, so a second call does nothing.
            if (voiceAudioSource)
            {
                if (voiceAudioSource.isPlaying)
                {
                    voiceAudioSource.Stop();
                }
                voiceAudioSource = null;
            }
        }

        /// <summary>
        /// Voiceを再生
        /// </summary>
        /// <param name="name"></param>
        public void playVoice(string name,float delayTime = 0)
        {
            if (isDisabled) { return; }

            // Voice names are not lowercased. They share playedSeList with SE, so an SE and a
            // voice with the same name block each other within one frame.
            if (playedSeList.Contains(name))
            {
                return;
            }

            playedSeList.Add(name);

            StartCoroutine(playVoiceCR(name,delayTime));
        }

        IEnumerator playVoiceCR(string name, float delayTime)
        {
            // The wait lets a running bundle preload fill voiceCacheDic first, which can avoid a
            // separate load.
            while (isVoicePreloading)
            {
                yield return null;
            }

            if (!voiceCacheDic.ContainsKey(name))
            {
                NotEditor.Debug.Log("ボイスを読み込みます: " + name);

                // An empty bundle name means the asset name had fewer than three
                // underscore-separated parts, so the voice is skipped.
                string bundleName = makeVoiceBundleName(name);
                if (string.IsNullOrEmpty(bundleName))
                {
                    NotEditor.Debug.LogError("ボイスを読み込めません: " + name);
                    yield break;
                }

                AssetBundleLoadAssetOperation audioClipRequest = AssetBundleManager.LoadAssetAsync(bundleName, name, typeof(AudioClip));
                if (audioClipRequest == null)
                {
                    NotEditor.Debug.LogError("AssetBundleLoadAssetOperation is null: " + name);
                    yield break;
                }
                yield return StartCoroutine(audioClipRequest);

                AudioClip audioClip = audioClipRequest.GetAsset<AudioClip>();

                if (audioClip == null)
                {
                    NotEditor.Debug.LogWarning("ボイスを読み込めませんでした: " + name);
                    yield break;
                }

                // Later plays of this name are served from the cache until clearVoiceCache runs.
                voiceCacheDic.Add(name, audioClip);
            }

            //再生に一回も選ばれていない、もっとも古い AudioSource を持ってくる
            AudioSource audioSource = seAudioSourceList[seCounter];
            // Voices take the next pool slot exactly like SE, so they advance the same counter.
            audioSource.volume = voiceVolume;

            seCounter++;
            seCounter %= maxSECounter;

            audioSource.Stop();
            audioSource.clip = voiceCacheDic[name];
            audioSource.PlayDelayed(delayTime);

            // The source is remembered so stopVoice can stop it later.
            voiceAudioSource = audioSource;
        }

        public void preloadVoiceBundle(string bundleName)
        {
            // Only one preload runs at a time; a second request is dropped with a warning, not
            // queued.
            if (isVoicePreloading)
            {
                NotEditor.Debug.LogWarning("ボイスのプリロード中にさらにプリロードがきました");
                return;
            }

            isVoicePreloading = true;

            // Every AudioClip in the bundle goes into voiceCacheDic. The flag clears only in the
            // completion callback, so playVoiceCR keeps waiting until then.
            StartCoroutine(SingletonMonoBehaviour<AssetBundleManager>.Instance.loadAllAssetsCR<AudioClip>(bundleName, voiceCacheDic, () =>
            {
                NotEditor.Debug.Log("ボイスの AssetBundle をプリロードしました： " + bundleName);
                isVoicePreloading = false;
            })
            );
        }

        public void clearVoiceCache()
        {
            NotEditor.Debug.Log("ボイスのキャッシュをクリアします");
            // Only the references are dropped; later voices are loaded one by one again.
            voiceCacheDic.Clear();
        }


        string makeVoiceBundleName(string assetName)
        {
            // The bundle comes from the first two underscore-separated parts, so "abc_01_003" maps
            // to "voice/abc_01.unity3d"; fewer than three parts returns an empty string.
            string[] tokenArray = assetName.Split('_');
            if (tokenArray.Length < 3)
            {
                NotEditor.Debug.LogError("ボイスのファイル名がおかしいです: " + assetName);
                return string.Empty;
            }
            return "voice/" + tokenArray[0] + "_" + tokenArray[1] + ".unity3d";
        }

        /// <summary>
        /// BGMの設定などを保存します。
        /// </summary>
        public void saveSetting()
        {
            // The whole preference object is saved under SAVE_FILENAME after any mute change.
            Garberex.Utility.PersistentData.Save<AudioPreference>(preference, SAVE_FILENAME);
            NotEditor.Debug.Log("オーディオ設定を保存しました");
        }

        /// <summary>
        /// BGMの設定などを読み込みます。
        /// </summary>
        public void loadSetting()
        {
            // A null result means no usable saved data. Defaults are then created (full volumes,
            // unmuted) and saved at once so the file exists next time.
            preference = Garberex.Utility.PersistentData.Load<AudioPreference>(SAVE_FILENAME);
            if (preference != null)
            {
                return;
            }

            NotEditor.Debug.Log("オーディを設定を読み込めなかったので初期値を設定します");
            preference = new AudioPreference(1.0f, 1.0f, false, false);
            saveSetting();
        }
    }

    //--------------------------------------------------------------------------
    //設定関係
    //--------------------------------------------------------------------------
    public class AudioPreference
    {
        /// <summary>
        /// These are raw values before the multipliers; the mute flags override them to 0 in the
        /// volume properties.
        /// </summary>
        public float bgmVolume;
        public float seVolume;
        public bool isBgmMute;
        public bool isSeMute;

        public AudioPreference(float bgmVolume, float seVolume, bool isBgmMute, bool isSeMute)
        {
            this.bgmVolume = bgmVolume;
            this.seVolume = seVolume;
            this.isBgmMute = isBgmMute;
            this.isSeMute = isSeMute;
        }
    }
}
