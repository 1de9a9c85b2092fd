// Stand-in for NGUI's widgets and panels (UIRect, UIWidget, UIBasicSprite, UISprite, UITexture, UILabel, UIAtlas,
// UISpriteData, UIPanel, UIRoot; NGUI 3.x, global namespace): they hold their values; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public Transform cachedTransform { get { return transform; } }
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    Texture mMainTexture; // not serialized here, so a placeholder widget starts without a texture and the code loads one

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public int width { get { return mWidth; } set { mWidth = value; } }
    public int height { get { return mHeight; } set { mHeight = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Texture mainTexture { get { return mMainTexture; } set { mMainTexture = value; } }
    public Vector4 border { get; set; }
    public void MakePixelPerfect() { }

    // Centre pivot: the widget's local position becomes the rect's centre.
    public void SetRect(float x, float y, float width, float height)
    {
        mWidth = Mathf.FloorToInt(width + 0.5f);
        mHeight = Mathf.FloorToInt(height + 0.5f);
        Vector3 pos = cachedTransform.localPosition;
        pos.x = Mathf.Floor(x + width * 0.5f + 0.5f);
        pos.y = Mathf.Floor(y + height * 0.5f + 0.5f);
        cachedTransform.localPosition = pos;
    }
}

public class UIBasicSprite : UIWidget
{
    [SerializeField] protected float mFillAmount = 1f;
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName = "";

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }
    // Never null: an atlas without that sprite (or no atlas) answers a blank entry.
    public UISpriteData GetAtlasSprite() { return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : new UISpriteData { name = mSpriteName }; }
}

public class UITexture : UIBasicSprite { }

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int fontSize { get { return mFontSize; } set { mFontSize = Mathf.Clamp(value, 0, 256); } }
    public void UpdateNGUIText() { NGUIText.fontSize = mFontSize; }
}

[System.Serializable]
public class UISpriteData
{
    [SerializeField] internal string name = "Sprite";
    public int width, height;
}

public class UIAtlas : MonoBehaviour
{
    [SerializeField] private List<UISpriteData> spriteList = new List<UISpriteData>();

    // Never null: a sprite the atlas lacks is added blank (the art is not here).
    public UISpriteData GetSprite(string name)
    {
        UISpriteData sd = spriteList.Find(s => s.name == name);
        if (sd == null) spriteList.Add(sd = new UISpriteData { name = name });
        return sd;
    }
}

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] Vector2 mClipOffset;
    [SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
    public bool widgetsAreStatic;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
    public Vector2 GetViewSize() { return new Vector2(mClipRange.z, mClipRange.w); }

    public void SetRect(float x, float y, float width, float height)
    {
        int w = Mathf.Max(2, (Mathf.FloorToInt(width + 0.5f) >> 1) << 1), h = Mathf.Max(2, (Mathf.FloorToInt(height + 0.5f) >> 1) << 1);
        mClipRange = new Vector4(Mathf.Floor(x + 0.5f), Mathf.Floor(y + 0.5f), w, h);
    }
}

public class UIRoot : MonoBehaviour
{
    public int activeHeight { get { return 720; } }  // NGUI's default manual height: no scene here sets another
}
