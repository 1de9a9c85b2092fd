// Stand-in for SpriteStudio 5 Player (Script_SpriteStudio_PartsRoot, Library_SpriteStudio): no drawing; an animation plays for its frames and reports its end.
using UnityEngine;

public static class Library_SpriteStudio
{
    public delegate bool FunctionCallBackPlayEnd(GameObject ObjectControl);

    [System.Serializable]
    public class AnimationInformationPlay
    {
        public string Name;
        public int FrameStart;
        public int FrameEnd;
    }
}

public class Script_SpriteStudio_PartsRoot : MonoBehaviour
{
    public enum PlayStyle { NO_CHANGE = -1 }

    const float FramePerSecond = 60f;
    const int FramesWithoutInformation = 3;

    // A prefab made from an sspj holds its animations; the art isn't here, so each holds the one the code plays first.
    public Library_SpriteStudio.AnimationInformationPlay[] ListInformationPlay = { new Library_SpriteStudio.AnimationInformationPlay { Name = "anime_1", FrameEnd = FramesWithoutInformation - 1 } };
    /// <summary>Called once the animation has played its times; returning false destroys the object, as SpriteStudio does.</summary>
    public Library_SpriteStudio.FunctionCallBackPlayEnd FunctionPlayEnd;

    int animationNo, timesPlay = 1;
    bool playing, paused;
    float timeLeft;

    // The prefab plays its animation once on start, unless the code has started one.
    void Start() { if (!playing) AnimationPlay(); }

    public int AnimationGetIndexNo(string Name)
    {
        if (ListInformationPlay != null)
            for (int i = 0; i < ListInformationPlay.Length; i++)
                if (ListInformationPlay[i] != null && ListInformationPlay[i].Name == Name) return i;
        return -1;
    }

    /// <summary>No -1 keeps the current animation; TimesPlay -1 keeps the current count, 0 loops for ever. Ranges, rate and style are not simulated.</summary>
    public bool AnimationPlay(int No = -1, int TimesPlay = -1, int FrameInitial = -1, float RateTime = 0f, PlayStyle KindStylePlay = PlayStyle.NO_CHANGE,
        string LabelRangeStart = "", int FrameRangeOffsetStart = int.MinValue, string LabelRangeEnd = "", int FrameRangeOffsetEnd = int.MaxValue)
    {
        if (No >= 0) animationNo = No;
        if (TimesPlay >= 0) timesPlay = TimesPlay;
        Library_SpriteStudio.AnimationInformationPlay info =
            ListInformationPlay != null && animationNo < ListInformationPlay.Length ? ListInformationPlay[animationNo] : null;
        int length = info != null ? System.Math.Max(info.FrameEnd - info.FrameStart + 1, 1) : FramesWithoutInformation;
        timeLeft = (length * System.Math.Max(timesPlay, 1) - System.Math.Clamp(FrameInitial, 0, length - 1)) / FramePerSecond;
        playing = true;
        paused = false;
        return true;
    }

    public bool AnimationPause(bool FlagSwitch) { paused = FlagSwitch; return true; }

    /// <summary>Sets the draw-manager view the parts are drawn through (null: none); nothing is drawn here.</summary>
    public void ViewSet(Component View) { }

    void Update()
    {
        if (!playing || paused || timesPlay == 0) return;
        timeLeft -= Time.deltaTime;
        if (timeLeft > 1e-4f) return;
        playing = false;
        if (FunctionPlayEnd != null && !FunctionPlayEnd(gameObject)) Destroy(gameObject);
    }
}
