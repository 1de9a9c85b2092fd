/*
 * Loops three effect materials through their _ProgressValue shader parameter for visual testing.
 * Start takes a per-object material from each renderer and marks the scene ready. Update then
 * drives two timer-based state machines: one is shared by the top-bottom and side effects with
 * 0.75 s ramps, the other drives the vanishing effect with 5 s ramps.
 */
using UnityEngine;

/*!
 * シェーダのテストクラス
 */
public class ShaderTestScene : Garberex.Scene.SceneRoot<ShaderTestScene> {
	/// <summary>
	/// Both state fields start at Wait, the default value, and cycle Wait, FadeOut, FadeIn, Wait.
	/// </summary>
	private enum State
	{
		Wait,
		FadeOut,
		FadeIn,
	}
	
	//! フェードにかかる時間
	private const float MAX_FADE_TIME = 0.75f;
	private const float MAX_VANISHING_FADE_TIME = 5f;
	
	//! 上下からのエフェクト
	[SerializeField] private GameObject effectObject0;
	//! 左右からのエフェクト
	[SerializeField] private GameObject effectObject1;
	//! 時間で消えていくエフェクト
	[SerializeField] private GameObject effectObject2;
	
	//! 上下からのエフェクトのマテリアル
	private Material effectMaterial0;
	//! 左右からのエフェクトのマテリアル
	private Material effectMaterial1;
	//! 時間で消えていくエフェクトのマテリアル
	private Material effectMaterial2;
	
	//! 状態
	private State state;
	//! 状態管理用： 経過時間
	private float stateTimer;
	
	//! 状態
	private State vanishingState;
	//! 状態管理用： 経過時間
	private float vanishingStateTimer;
	
	// Use this for initialization
	void Start ()
	{
		effectMaterial0 = effectObject0.GetComponent<Renderer>().material;
		effectMaterial1 = effectObject1.GetComponent<Renderer>().material;
		effectMaterial2 = effectObject2.GetComponent<Renderer>().material;
		
		isReady = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// 状態管理
		stateTimer += Time.deltaTime;
		vanishingStateTimer += Time.deltaTime;
		
		//--------------------
		// 上下や左右からのエフェクトのステート
		//--------------------
		switch(state)
		{
		case State.Wait:
			// Each wait lasts just over one second; the timer is reset to 0, so any overshoot is
			// dropped.
			if(stateTimer > 1)
			{
				state = State.FadeOut;
				stateTimer = 0;
			}
			break;
		case State.FadeIn:
			if(stateTimer > MAX_FADE_TIME)
			{
				effectMaterial0.SetFloat("_ProgressValue", 0);
				effectMaterial1.SetFloat("_ProgressValue", 0);
				state = State.Wait;
				stateTimer = 0;
			}
			else
			{
				// FadeIn ramps the value down: 0.3 s into the phase gives 1 - 0.3/0.75 = 0.6.
				effectMaterial0.SetFloat("_ProgressValue", 1.0f - stateTimer / MAX_FADE_TIME);
				effectMaterial1.SetFloat("_ProgressValue", 1.0f - stateTimer / MAX_FADE_TIME);
			}
			break;
		case State.FadeOut:
			if(stateTimer > MAX_FADE_TIME)
			{
				// Pinning to exactly 1 at the end avoids leaving the value short of the target
				// after the last partial frame.
				effectMaterial0.SetFloat("_ProgressValue", 1);
				effectMaterial1.SetFloat("_ProgressValue", 1);
				state = State.FadeIn;
				stateTimer = 0;
			}
			else
			{
				// FadeOut ramps up, so one full cycle of this pair takes about 1 + 0.75 + 0.75 =
				// 2.5 s.
				effectMaterial0.SetFloat("_ProgressValue", stateTimer / MAX_FADE_TIME);
				effectMaterial1.SetFloat("_ProgressValue", stateTimer / MAX_FADE_TIME);
			}
			break;
		}
		
		//--------------------
		// 時間で消えていくエフェクトのステート
		//--------------------
		switch(vanishingState)
		{
		case State.Wait:
			if(vanishingStateTimer > 1)
			{
				vanishingState = State.FadeOut;
				vanishingStateTimer = 0;
			}
			break;
		case State.FadeIn:
			if(vanishingStateTimer > MAX_VANISHING_FADE_TIME)
			{
				effectMaterial2.SetFloat("_ProgressValue", 0);
				vanishingState = State.Wait;
				vanishingStateTimer = 0;
			}
			else
			{
				// Same pattern over 5 s: 2 s into FadeIn gives 1 - 2/5 = 0.6, and the full cycle
				// takes about 11 s.
				effectMaterial2.SetFloat("_ProgressValue", 1.0f - vanishingStateTimer / MAX_VANISHING_FADE_TIME);
			}
			break;
		case State.FadeOut:
			if(vanishingStateTimer > MAX_VANISHING_FADE_TIME)
			{
				effectMaterial2.SetFloat("_ProgressValue", 1);
				vanishingState = State.FadeIn;
				vanishingStateTimer = 0;
			}
			else
			{
				effectMaterial2.SetFloat("_ProgressValue", vanishingStateTimer / MAX_VANISHING_FADE_TIME);
			}
			break;
		}
		
	}
}
