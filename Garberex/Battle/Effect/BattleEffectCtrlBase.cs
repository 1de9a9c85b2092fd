/*
 * Shared state and lifecycle for battle effects handed out by BattleEffectManager. init binds the
 * manager, filename and category and marks the effect showing; show reactivates the object and
 * restarts the timer. release clears the showing flag first, so frame-driven timing stops, then
 * returns the effect through releaseEffect and deactivates the object.
 */
using UnityEngine;

using Garberex.Utility.NotEditor;

namespace Garberex.Battle.Effect {

public abstract class BattleEffectCtrlBase : MonoBehaviour {
    public string filename { get; protected set; }
    public EffectCategory category { get; protected set; }

    protected BattleEffectManager effectManager;
    protected float currentTime;
    protected bool isShowing;

    public void init(BattleEffectManager effectManager, string filename, EffectCategory category = EffectCategory.Normal) {
        this.effectManager = effectManager;
        this.filename = filename;
        this.category = category;
        isShowing = true;
        currentTime = 0;
    }

    protected void release() {
        isShowing = false;
        effectManager.releaseEffect(this);
        this.gameObject.SetActive(false);
    }


    /// <summary>
    /// エフェクトを表示する
    /// </summary>
    public void show() {
        this.gameObject.SetActive(true);
        isShowing = true;
        currentTime = 0;
    }

    /// <summary>
    /// エフェクトの再生
    /// </summary>
    public virtual void play() {
    }
}
}
