// Stand-in for Utage (Madnesslabo's scenario engine): no text, pictures or sound; a scenario "plays", sends its SendMessage commands and ends; parameters are kept.
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public class AdvEngine : MonoBehaviour
    {
        /// <summary>What the stand-in knows of the scenarios: label -> its SendMessage commands, in order (none by default).</summary>
        public static readonly Dictionary<string, List<AdvCommandSendMessage>> Scenarios = new Dictionary<string, List<AdvCommandSendMessage>>();
        const int FramesToEnd = 3;

        public AdvParamManager Param { get; } = new AdvParamManager();
        public AdvUiManager UiManager { get; } = new AdvUiManager();
        public SoundManager SoundManager { get; } = new SoundManager();
        /// <summary>Receives OnDoCommand/OnWait (Utage's scenario player's SendMessage target); default: the root object above the engine.</summary>
        private GameObject SendMessageTarget { get; set; }
        public string StartScenarioLabel { get; set; }
        public bool IsLoading { get; private set; } = true;
        public bool IsEndScenario { get; private set; }

        List<AdvCommandSendMessage> commands;
        int index, framesToEnd = -1;
        bool doing;

        void Start() { IsLoading = false; }

        public void StartGame()
        {
            Debug.Log("Utage: play scenario " + StartScenarioLabel + " " + Param);
            commands = StartScenarioLabel != null && Scenarios.TryGetValue(StartScenarioLabel, out var c) ? c : null;
            index = 0;
            doing = false;
            framesToEnd = FramesToEnd;
            IsEndScenario = false;
        }

        // A SendMessage command: OnDoCommand once, then OnWait every frame while the target keeps IsWait true.
        void Update()
        {
            if (framesToEnd < 0) return;
            if (commands != null && index < commands.Count)
            {
                AdvCommandSendMessage command = commands[index];
                GameObject target = SendMessageTarget ? SendMessageTarget : transform.root.gameObject;
                if (!doing) { doing = true; command.IsWait = false; target.SendMessage("OnDoCommand", command, SendMessageOptions.DontRequireReceiver); }
                target.SendMessage("OnWait", command, SendMessageOptions.DontRequireReceiver);
                if (!command.IsWait) { doing = false; index++; }
                return;
            }
            if (--framesToEnd < 0) { IsEndScenario = true; Debug.Log("Utage: scenario " + StartScenarioLabel + " ended"); }
        }
    }

    public class AdvCommandSendMessage
    {
        public AdvCommandSendMessage(string name, string arg2 = "") { Name = name; Arg2 = arg2; }
        public string Name { get; private set; }
        public string Arg2 { get; private set; }
        public bool IsWait { get; set; }
    }

    public class AdvParamManager
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public bool TrySetParameter(string key, object parameter) { values[key] = parameter; return true; }
        public object GetParameter(string key) { return values.TryGetValue(key, out object v) ? v : null; }
        public override string ToString() { return "{" + string.Join(", ", values) + "}"; }
    }

    public class AdvUiManager
    {
        public void ShowMessageWindow() { } // no message window is drawn
    }

    public class SoundManager
    {
        public float BgmVolume { get; set; }
        public float SeVolume { get; set; }
        public float VoiceVolume { get; set; }
    }

    public class UguiNovelText : UnityEngine.UI.Text { }
}
