/*
 * Shows a number on a label with scale and fade animations. The first display pops the label in
 * from triple size while its alpha rises, and a later count change swells the label, swaps the
 * number and colour at full size, then shrinks it back. Both paths do nothing while the object is
 * inactive, and the tutorial variants activate it first.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

namespace Garberex.Battle
{
public class EnemyWaitLabel : MonoBehaviour
{
  private const float INCOMING_DURATION = 0.75f;
  private const float DECRIMENT_DURATION = 0.25f;
  [SerializeField]
  private UILabel countLabel;
  [SerializeField]
  private TweenAlpha tweenAlpha;

  public void init(int count)
  {
    this.updateInitialWaitCount(count);
  }

  public void updateInitialWaitCount(int count)
  {
    if (!this.gameObject.activeSelf)
    {
      return;
    }

    this.countLabel.text = count.ToString();
    this.updateColor(count);

    this.tweenAlpha.duration = INCOMING_DURATION;
    this.tweenAlpha.from = 0.5f;
    this.tweenAlpha.to = 1.0f;
    this.tweenAlpha.ResetToBeginning();
    this.tweenAlpha.enabled = true;

    this.transform.localScale = new Vector3(3.0f, 3.0f, 1.0f);
    // Stops any running scale tween so that an unfinished count-change animation cannot keep
    // driving the scale against this one.
    this.transform.DOKill();
    this.transform.DOScale(1.0f, INCOMING_DURATION).SetEase(Ease.OutBack);
  }

  public void updateInitialWaitCountForTutorial(string displayString, int count)
  {
    if (!this.gameObject.activeSelf)
    {
      this.gameObject.SetActive(true);
    }

    this.updateInitialWaitCount(count);
    // Runs after the base update, so the custom text replaces the number while the colour still
    // comes from count.
    this.countLabel.text = displayString;
  }

  public void updateWaitCountForTutorial(string displayString, int count)
  {
    if (!this.gameObject.activeSelf)
    {
      this.gameObject.SetActive(true);
    }

    this.updateWaitCount(count);
    this.countLabel.text = displayString;
  }

  public void updateWaitCount(int count)
  {
    if (!this.gameObject.activeSelf)
    {
      return;
    }

    this.StartCoroutine(this.updateWaitCountPresentationCR(count));
  }

  private IEnumerator updateWaitCountPresentationCR(int count)
  {
    bool isTweenCompleted = false;

    // Scales up over 0.25 s, and the coroutine polls the completion flag each frame so the text
    // swap happens only at full size.
    this.transform.DOKill();
    this.transform.DOScale(3.0f, DECRIMENT_DURATION).SetEase(Ease.OutBack).OnComplete(() => {
      isTweenCompleted = true;
    });

    while (!isTweenCompleted)
    {
      yield return null;
    }

    this.countLabel.text = count.ToString();
    this.updateColor(count);

    // Holds the enlarged new value for 0.25 s before shrinking, so a full change takes about 0.75
    // s.
    yield return new WaitForSeconds(DECRIMENT_DURATION);

    this.transform.DOScale(1.0f, DECRIMENT_DURATION).SetEase(Ease.OutBack);
  }

  private void updateColor(int count)
  {
    // A count of 0 shows red, 1 shows yellow, and any other value, negatives included, shows
    // white.
    switch(count)
    {
    case 0:
      this.countLabel.color = new Color(1.0f, 0.0f, 0.0f);
      break;
    case 1:
      this.countLabel.color = new Color(1.0f, 1.0f, 0.0f);
      break;
    default:
      this.countLabel.color = new Color(1.0f, 1.0f, 1.0f);
      break;
    }
  }
}
}
