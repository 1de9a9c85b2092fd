/*
 * Builds a 9×9 grid of guide cells at Awake and shows or hides guide markers on listed squares.
 * Any listed square outside the public viewRect is skipped, so the caller must set viewRect before
 * showGuide or hideGuide is used. clear hides every marker on all cells, regardless of viewRect.
 */
using Garberex.Utility.NotEditor;
using System.Collections.Generic;
using Garberex.Data.Battle;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle.Onboard
{
  /// <summary>
  /// 盤上ガイド用のパネル
  /// </summary>
  public class GuidePanel : MonoBehaviour
  {
    [SerializeField]
    private UIPanel uiPanel;
    [SerializeField]
    private GameObject guideCellTemplate;

    public GridRect viewRect;

    private GuideCell[,] guideCellMatrix = new GuideCell[9, 9];

    private void Awake()
    {
      initGuideCells();
    }

    private void initGuideCells()
    {
      for (int i = 0, count = 81; i < count; i++)
      {
        GameObject obj = GameObject.Instantiate(guideCellTemplate) as GameObject;
        GuideCell guideCell = obj.GetComponent<GuideCell>();
        if (guideCell == null)
        {
          Debug.LogError("GuideCell を生成できませんでした");
          break;
        }

        // Cells are made row by row; for example, i = 23 gives x = 5 and y = 2.
        int x = i % 9;
        int y = Mathf.FloorToInt(i / 9);
        // Clones share the template's parent, so they are placed in the same local space as the
        // template.
        obj.transform.parent = guideCellTemplate.transform.parent;
        obj.transform.localScale = Vector3.one;
        obj.transform.localPosition = (Vector3)BattleUtil.CalcKomaDrawPosition(x, y);
        
        guideCellMatrix[x, y] = guideCell;
      }
      // The template is hidden only after cloning, so the clones start active.
      guideCellTemplate.SetActive(false);

      // Set after every cell is placed, so NGUI stops re-checking the widgets' positions.
      uiPanel.widgetsAreStatic = true;
    }

    /// <summary>
    /// ブロックを表示します。
    /// </summary>
    public void showGuide(List<GridPosition> gridPosList, GuideCell.GuideType guideType, UISprite sprite = null, GuideCell.OnClickGuideCellDelegate callback = null)
    {
      foreach (GridPosition gridPos in gridPosList)
      {
        if (viewRect.contains(gridPos))
        {
          guideCellMatrix[gridPos.x, gridPos.y].show(guideType, sprite, callback);
        }
      }
    }
    
    /// <summary>
    /// ブロックを非表示にします。
    /// </summary>
    public void hideGuide(List<GridPosition> gridPosList, GuideCell.GuideType guideType)
    {
      foreach (GridPosition gridPos in gridPosList)
      {
        if (viewRect.contains(gridPos))
        {
          guideCellMatrix[gridPos.x, gridPos.y].hide(guideType);
        }
      }
    }

    /// <summary>
    /// 全てのガイドを非表示にします
    /// </summary>
    public void clear()
    {
      foreach (GuideCell guideCell in guideCellMatrix)
      {
        guideCell.hide(GuideCell.GuideType.ALL);
      }
    }
  }
}
