/*
 * Shows a modal dialog with one, two or three buttons, fades and scales it in, and then fades it,
 * stretches it and destroys it once a button is pressed. Each Show overload writes the message,
 * activates the panel and its buttons, replaces each button's click list with the caller's
 * callback followed by windowClose and an optional sound, and starts ShowTweenAction. windowClose
 * runs CloseTweenAction, whose alpha tween finish handler deactivates and destroys the GameObject,
 * so one panel instance serves a single open and close. The alpha tween and the DOTween scale
 * tweens run side by side over fadeDuration.
 */
using UnityEngine;
using DG.Tweening;

using Garberex.Audio;
using Garberex.Utility;


public class DialogPanel : MonoBehaviour {
	
	public string text;

    public UILabel windowText;

    public UIButton okButton   = null;
    public UIButton acceptButton = null;
    public string   acceptSe;
    public UIButton cancelButton = null;
    public string   cancelSe;
    
    public UIButton Button1   = null;
    public UIButton Button2   = null;
    public UIButton Button3   = null;

    /// <summary>
    /// 開閉時のSE
    /// </summary>
    [SerializeField]
    private string _PlayOpenSeName = null;
    [SerializeField]
    private string _PlayCloseSeName = null;

    /// <summary>
    /// Play1回だけの再生
    /// </summary>
    private TweenAlpha _dialogTweenAlpha = null;
    /// <summary>
    /// Lazily adds one disabled TweenAlpha to this GameObject on first use and reuses it for both
    /// opening and closing. Its duration is copied from fadeDuration when it is created, so later
    /// changes to fadeDuration do not reach it.
    /// </summary>
    private TweenAlpha dialogTweenAlpha {
        get {
            if (_dialogTweenAlpha == null) {
                _dialogTweenAlpha         = gameObject.AddComponent<TweenAlpha>();
                _dialogTweenAlpha.enabled = false;
                _dialogTweenAlpha.method  = UITweener.Method.EaseOut;
                _dialogTweenAlpha.duration = fadeDuration;
            }
            return _dialogTweenAlpha;
        }
    }

    /// <summary>
    /// スケールアクションの演出値
    /// </summary>
    private float fadeOutScaleY;
    /// <summary>
    /// Close targets: X grows to 2, while fadeOutScaleY has no assignment in this class and stays
    /// at its default of 0, so over 0.25 s the panel widens and flattens.
    /// </summary>
    private float fadeOutScaleX = 2f;
    /// <summary>
    /// Opening starts from one tenth of full size, and DOScale grows it to 1 with an OutBack
    /// overshoot.
    /// </summary>
    private Vector3 fadeInScale = new Vector3( 0.1f, 0.1f, 0.1f );
    private float fadeDuration = 0.25f;

	void Start () {
	}

	public void Show( string text, EventDelegate.Callback okEvent )
	{
        ShowTweenAction();
		
		windowText.text = text;

        NGUITools.SetActive(this.gameObject, true);
        NGUITools.SetActive(okButton.gameObject, true);
		
		// Set clears any callbacks left from an earlier Show before adding okEvent, so on click
		// the caller's callback runs first, then windowClose, then the accept sound.
		EventDelegate.Set(okButton.onClick, okEvent);
		EventDelegate.Add (okButton.onClick, new EventDelegate.Callback (windowClose));

        // SE
        if (!string.IsNullOrEmpty(acceptSe) )
        {
            EventDelegate.Add(okButton.onClick, () => {
                AudioManager.Instance.playSE(acceptSe, 0f);
            }
            );
        }
	}

	// OKダイアログ
    public void Show(string text, EventDelegate.Callback okEvent, EventDelegate.Callback cancelEvent)
	{
        ShowTweenAction();

        windowText.text = text;

        NGUITools.SetActive(this.gameObject, true);
        NGUITools.SetActive(acceptButton.gameObject, true);
        NGUITools.SetActive(cancelButton.gameObject, true);
		
        EventDelegate.Set(acceptButton.onClick, okEvent);
        EventDelegate.Add(acceptButton.onClick, new EventDelegate.Callback(windowClose));

        // The cancel button is wired the same way: cancelEvent runs first, then windowClose, then
        // cancelSe if it is set.
        EventDelegate.Set(cancelButton.onClick, cancelEvent);
        EventDelegate.Add(cancelButton.onClick, new EventDelegate.Callback(windowClose));

        // SE
        if (!string.IsNullOrEmpty(acceptSe) )
        {
            EventDelegate.Add(acceptButton.onClick, () =>
            {
                AudioManager.Instance.playSE(acceptSe, 0f);
            }
            );
        }
        
        if (!string.IsNullOrEmpty(cancelSe) )
        {
            EventDelegate.Add(cancelButton.onClick, () => {
                AudioManager.Instance.playSE(cancelSe, 0f);
            }
            );
        }
	}

    /// <summary>
    /// In the three-button variant, Button1 maps to okEvent with acceptSe, while Button2 (ngEvent)
    /// and Button3 (cancelEvent) both play cancelSe; every button closes the dialog.
    /// </summary>
    public void Show(string text, EventDelegate.Callback okEvent, EventDelegate.Callback ngEvent, EventDelegate.Callback cancelEvent)
    {
        ShowTweenAction();

        windowText.text = text;

        NGUITools.SetActive(this.gameObject, true);
        NGUITools.SetActive(Button1.gameObject, true);
        NGUITools.SetActive(Button2.gameObject, true);
        NGUITools.SetActive(Button3.gameObject, true);
        
        EventDelegate.Set(Button1.onClick, okEvent);
		EventDelegate.Add (Button1.onClick, new EventDelegate.Callback (windowClose));
		EventDelegate.Set(Button2.onClick, ngEvent);
		EventDelegate.Add (Button2.onClick, new EventDelegate.Callback (windowClose));
		EventDelegate.Set(Button3.onClick, cancelEvent);
		EventDelegate.Add (Button3.onClick, new EventDelegate.Callback (windowClose));

        // SE
        if (!string.IsNullOrEmpty(acceptSe) )
        {
            EventDelegate.Add(Button1.onClick, () => {
                AudioManager.Instance.playSE(acceptSe, 0f);
            } );
        }
        
        if (!string.IsNullOrEmpty(cancelSe) )
        {
            EventDelegate.Add(Button2.onClick, () => {
                AudioManager.Instance.playSE(cancelSe, 0f);
            } );
            EventDelegate.Add(Button3.onClick, () => {
                AudioManager.Instance.playSE(cancelSe, 0f);
            } );
        }

    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Public so that buttons can call it; it starts the close animation and sound, and the panel
    /// is destroyed when the fade ends.
    /// </summary>
    public void windowClose()
    {
        CloseTweenAction();
    }

    #region ダイアログ展開のアクション

    /// <summary>
    /// ダイアログ開く時のアクション
    /// </summary>
    private void ShowTweenAction()
    {
        // 展開音を鳴らす
        AudioManager.Instance.playSE("se04_dialog");

        // Setting from 0 to 1 and calling ResetToBeginning makes the tween restart from fully
        // transparent even if it ran before; enabling it starts playback.
        dialogTweenAlpha.from = 0f;
        dialogTweenAlpha.to = 1f;
        dialogTweenAlpha.SetOnFinished(new EventDelegate.Callback(ShowTweenFinish));
        dialogTweenAlpha.ResetToBeginning();
        dialogTweenAlpha.enabled = true;

        this.transform.localScale = fadeInScale;
        this.transform.DOScale(1f, fadeDuration).SetEase(DG.Tweening.Ease.OutBack);

        // Openするときの再生があれば
        if (!string.IsNullOrEmpty(_PlayOpenSeName)) {
            AudioManager.Instance.playSE(_PlayOpenSeName);
        }
    }

    /// <summary>
    /// ダイアログ開いた時のアクション終了時
    /// </summary>
    private void ShowTweenFinish()
    {

    }

    /// <summary>
    /// ダイアログ閉じる時のアクション
    /// </summary>
    private void CloseTweenAction()
    {
        // 閉じる音は同じものを設定する
        AudioManager.Instance.playSE("se04_dialog");

        dialogTweenAlpha.from = 1f;
        dialogTweenAlpha.to = 0f;
        // Switching the finish handler to CloseTweenFinish means the panel is destroyed only after
        // the fade-out completes, not at the moment the button is clicked.
        dialogTweenAlpha.SetOnFinished(new EventDelegate.Callback(CloseTweenFinish));
        dialogTweenAlpha.ResetToBeginning();
        dialogTweenAlpha.enabled = true;

        this.transform.DOScaleX(fadeOutScaleX, fadeDuration).SetEase(DG.Tweening.Ease.OutCubic);
        this.transform.DOScaleY(fadeOutScaleY, fadeDuration).SetEase(DG.Tweening.Ease.OutCubic);

        // Closeの再生があれば
        if (!string.IsNullOrEmpty(_PlayCloseSeName)) {
            AudioManager.Instance.playSE(_PlayCloseSeName);
        }
    }

    private void CloseTweenFinish()
    {
        // Deactivates the panel at once and then destroys it, so callers need a new DialogPanel
        // for the next dialog.
        NGUITools.SetActive(this.gameObject, false);
        // 自分自身を壊す 
        NGUITools.Destroy(this.gameObject);
    }

    #endregion

}
