/*
 * Controls the overlay markers on one board square: separate child objects for player, enemy,
 * selectable, movable and current-selection guides, each toggled on its own. show turns one marker
 * on, copying atlas and sprite name from a caller-supplied sprite for the movable and placeholder
 * markers. It also stores a click callback, which onClick forwards together with this cell. hide
 * turns one marker or all of them off, and Awake starts every marker hidden.
 */
using Garberex.Utility.NotEditor;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle.Onboard
{
  /// <summary>
  /// 盤上にガイドを表示する際に必要となるマス
  /// </summary>
  public class GuideCell : MonoBehaviour
  {
    public enum GuideType
    {
      /// <summary>
      /// 全て
      /// </summary>
      ALL = 0,

      /// <summary>
      /// プレイヤーのコマ
      /// </summary>
      PLAYER = 1,

      /// <summary>
      /// 敵のコマ
      /// </summary>
      ENEMY = 2,

      /// <summary>
      /// 選択できる駒
      /// </summary>
      CHOICE = 3,

      /// <summary>
      /// 移動可能又は打込可能
      /// </summary>
      MOVABLE = 4,

      /// <summary>
      /// 現在選択しているマス
      /// </summary>
      PLACEHOLDER = 5,
    }

    public delegate void OnClickGuideCellDelegate(GuideCell guideCell);

    [SerializeField]
    private GameObject playerGuide;
    [SerializeField]
    private GameObject enemyGuide;
    [SerializeField]
    private GameObject choiceGuide;
    [SerializeField]
    private GameObject movableGuide;
    [SerializeField]
    private UISprite movableGuideSprite;
    [SerializeField]
    private BoxCollider movableGuideCollider;
    [SerializeField]
    private UIButton movableGuideButton;
    [SerializeField]
    private GameObject placeHolder;
    [SerializeField]
    private UISprite placeHolderSprite;

    /// <summary>
    /// Replaced on every show call whatever the guide type, and never touched by hide.
    /// </summary>
    private OnClickGuideCellDelegate onClickCallback;

    private void Awake()
    {
      playerGuide.SetActive(false);
      enemyGuide.SetActive(false);
      choiceGuide.SetActive(false);
      movableGuide.SetActive(false);
      placeHolder.SetActive(false);
    }

    public void hide(GuideType guideType)
    {
      switch (guideType)
      {
        case GuideType.ALL:
          playerGuide.SetActive(false);
          enemyGuide.SetActive(false);
          choiceGuide.SetActive(false);
          movableGuide.SetActive(false);
          placeHolder.SetActive(false);
          break;
        case GuideType.PLAYER:
          playerGuide.SetActive(false);
          break;
        case GuideType.ENEMY:
          enemyGuide.SetActive(false);
          break;
        case GuideType.CHOICE:
          choiceGuide.SetActive(false);
          break;
        case GuideType.MOVABLE:
          movableGuide.SetActive(false);
          break;
        case GuideType.PLACEHOLDER:
          placeHolder.SetActive(false);
          break;
        default:
          Debug.LogWarning("不明な GuideType: " + guideType);
          break;
      }
    }

    /// <summary>
    /// Passes this cell to the callback from the latest show call; with no callback stored it does
    /// nothing.
    /// </summary>
    public void onClick()
    {
      if (onClickCallback != null)
      {
        onClickCallback(this);
      }
    }

    /// <summary>
    /// The callback also decides whether the movable marker's collider and button respond. A later
    /// show call without a callback, even for another guide type, therefore turns clicking on the
    /// movable marker off.
    /// </summary>
    public void show(GuideType guideType, UISprite sprite, OnClickGuideCellDelegate callback = null)
    {
      onClickCallback = callback;

      if (onClickCallback == null)
      {
        movableGuideCollider.enabled = false;
        movableGuideButton.enabled = false;
      }
      else
      {
        movableGuideCollider.enabled = true;
        movableGuideButton.enabled = true;
      }

      switch (guideType)
      {
        // Asking to show ALL only logs a warning; no marker is turned on.
        case GuideType.ALL:
          Debug.LogWarning("全部を表示は実装してません。必要？");
          break;
        case GuideType.PLAYER:
          playerGuide.SetActive(true);
          break;
        case GuideType.ENEMY:
          enemyGuide.SetActive(true);
          break;
        case GuideType.CHOICE:
          // The selectable marker stays hidden while BattleConfig reports guides as disabled, and
          // nothing is shown in its place.
          if (!BattleConfig.Instance.isGuideDisabled)
          {
            choiceGuide.SetActive(true);
          }
          break;
        case GuideType.MOVABLE:
          if (sprite == null)
          {
            Debug.LogError("Sprite の指定がありません");
          }
          else
          {
            // Atlas and sprite name are assigned only when they differ, so repeated calls with the
            // same sprite leave the widget as it is.
            if (movableGuideSprite.atlas != sprite.atlas)
            {
              movableGuideSprite.atlas = sprite.atlas;
            }
            if (movableGuideSprite.spriteName != sprite.spriteName)
            {
              movableGuideSprite.spriteName = sprite.spriteName;
              // The button's normal sprite is kept in step, so when the button returns to its
              // normal state it restores this sprite rather than an older one.
              movableGuideButton.normalSprite = sprite.spriteName;
            }
            movableGuide.SetActive(true);
          }
          break;
        case GuideType.PLACEHOLDER:
          if (sprite == null)
          {
            Debug.LogError("Sprite の指定がありません");
          }
          else
          {
            if (placeHolderSprite.atlas != sprite.atlas)
            {
              placeHolderSprite.atlas = sprite.atlas;
            }
            if (placeHolderSprite.spriteName != sprite.spriteName)
            {
              placeHolderSprite.spriteName = sprite.spriteName;
            }
            placeHolder.SetActive(true);
          }
          break;
        default:
          Debug.LogWarning("不明な GuideType: " + guideType);
          break;
      }
    }
  }
}
