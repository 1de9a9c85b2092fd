// Stand-in for NGUI's controls (UIButtonColor, UIButton, UIToggle, UIInput, UIProgressBar, UIPopupList, UICamera,
// UIDragObject; NGUI 3.x, global namespace). Input comes as NGUI's messages: go.SendMessage("OnClick") clicks.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State { Normal, Hover, Pressed, Disabled }

    public GameObject tweenTarget;
    protected State mState = State.Normal;
    protected bool mInitDone;
    protected UIWidget mWidget;
    Color mDefaultColor = Color.white;

    public State state { get { return mState; } set { SetState(value, false); } }
    public Color defaultColor { get { if (!mInitDone) OnInit(); return mDefaultColor; } set { if (!mInitDone) OnInit(); mDefaultColor = value; if (mState == State.Normal && mWidget != null) mWidget.color = value; } }

    protected virtual void Awake() { if (!mInitDone) OnInit(); }

    protected virtual void OnInit()
    {
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        mWidget = tweenTarget.GetComponent<UIWidget>();
        if (mWidget != null) mDefaultColor = mWidget.color;
    }

    /// <summary>
    /// This stub only stores the state and leaves the widget colour as it is, whereas NGUI's
    /// UIButtonColor also tweens the target widget to that state's colour.
    /// </summary>
    public virtual void SetState(State state, bool instant)
    {
        if (!mInitDone) OnInit();
        mState = state;
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;

    public string hoverSprite = "", pressedSprite = "", disabledSprite = "";
    public List<EventDelegate> onClick = new List<EventDelegate>();
    [SerializeField] bool mColliderEnabled = true; // stands in for the button's collider being enabled
    string mNormalSprite;
    UISprite mSprite;

    public bool isEnabled
    {
        get { return enabled && mColliderEnabled; }
        set { if (isEnabled == value) return; mColliderEnabled = value; SetState(value ? State.Normal : State.Disabled, false); }
    }

    public string normalSprite { get { if (!mInitDone) OnInit(); return mNormalSprite; } set { if (!mInitDone) OnInit(); mNormalSprite = value; if (mState == State.Normal) SetSprite(value); } }

    protected override void OnInit()
    {
        base.OnInit();
        mSprite = mWidget as UISprite;
        if (mSprite != null) mNormalSprite = mSprite.spriteName;
    }

    public override void SetState(State state, bool immediate)
    {
        base.SetState(state, immediate);
        SetSprite(state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : state == State.Disabled ? disabledSprite : mNormalSprite);
    }

    void SetSprite(string sp) { if (mSprite != null && !string.IsNullOrEmpty(sp) && mSprite.spriteName != sp) mSprite.spriteName = sp; }

    // NGUI's click: with the button enabled, runs onClick with UIButton.current set.
    void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

public class UIToggle : MonoBehaviour
{
    public static BetterList<UIToggle> list = new BetterList<UIToggle>();
    public static UIToggle current;

    public UIWidget activeSprite;
    [SerializeField] private bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mIsActive = true, mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set { if (!mStarted) startsActive = value; else Set(value); }
    }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void Start()
    {
        if (mStarted) return;
        mIsActive = !startsActive;
        mStarted = true;
        Set(startsActive);
    }

    void OnClick() { if (enabled) value = !value; }

    // onChange runs with UIToggle.current set (also at Start, as in NGUI).
    void Set(bool state)
    {
        if (!mStarted) { mIsActive = startsActive = state; return; }
        if (mIsActive == state) return;
        mIsActive = state;
        // The alpha changes at once here, whereas NGUI's UIToggle fades the active sprite with a
        // short TweenAlpha unless the change is instant, and also switches off the other toggles
        // of its group.
        if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = null; }
    }
}

public class UIInput : MonoBehaviour
{
    private static UIInput current;

    [SerializeField] private UILabel label;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected string mValue = "";
    string mDefaultText = "";

    /// <summary>
    /// In this stub isSelected is only a stored flag, whereas in NGUI setting it selects or
    /// deselects the input through UICamera.
    /// </summary>
    public bool isSelected { get; set; }
    public string defaultText { get { return mDefaultText; } set { mDefaultText = value; UpdateLabel(); } }

    public string value
    {
        get { return mValue; }
        set
        {
            if (mValue == value) return;
            mValue = value;
            UpdateLabel();
            Run(onChange);
        }
    }

    void Run(List<EventDelegate> handlers)
    {
        if (current != null) return;
        current = this;
        try { EventDelegate.Execute(handlers); }
        finally { current = null; }
    }

    void UpdateLabel() { if (label != null) label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue; }
}

public class UIProgressBar : MonoBehaviour
{
    [SerializeField] protected float mValue = 1f;
    /// <summary>
    /// This setter only clamps and stores the value, whereas NGUI's UIProgressBar also updates its
    /// foreground and runs onChange when the value changes.
    /// </summary>
    public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UIPopupList : MonoBehaviour
{
    public static UIPopupList current;

    [SerializeField] private List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (value == null || current == this) return;
            UIPopupList old = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = old; }
        }
    }
}

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public GameObject pressed;
        public GameObject dragged;
    }

    public static MouseOrTouch currentTouch;
    public static Camera currentCamera;
    public static GameObject fallThrough;
}

public class UIDragObject : MonoBehaviour
{
    public Transform target;
    public Vector3 dragMovement = Vector3.one;
}
