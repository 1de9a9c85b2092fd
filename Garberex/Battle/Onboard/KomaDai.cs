/*
 * Keeps the piece stand's resting local position and a start position 1080 units to its left, and
 * slides between them along x with DOTween.
 */
using DG.Tweening;
using Garberex.Utility;
using UnityEngine;

namespace Garberex.Battle.Onboard
{
/// <summary>
/// 駒台
/// </summary>
public class KomaDai : SingletonMonoBehaviour<KomaDai>
{
	Vector3	originalPos = Vector3.zero;
	Vector3	incomingPos = Vector3.zero;

	public override void Awake()
	{
		base.Awake();
		originalPos = transform.localPosition;
		incomingPos = originalPos;
		// Derived in Awake from the editor position, so resetToIncomingPos and outgoing depend on
		// Awake having run.
		incomingPos.x -= 1080;
	}

	/// <summary>
	/// 登場前の位置に置く
	/// </summary>
	public void resetToIncomingPos()
	{
		transform.localPosition = incomingPos;
	}

	/// <summary>
	/// 登場アニメーションさせる
	/// </summary>
	public void incoming( float duration)
	{
		gameObject.SetActive( true);
		// Only x is tweened; y and z stay where they are.
		transform.DOLocalMoveX( originalPos.x, duration, false).SetEase( Ease.OutQuad);
	}

	/// <summary>
	/// 退場アニメーションさせる
	/// </summary>
	/// <param name="duration">Duration.</param>
	public void outgoing( float duration)
	{
		transform.DOLocalMoveX( incomingPos.x, duration, false).SetEase( Ease.OutQuad);
	}
}
}
