/*
 * Lays out the 9×9 board squares once at Start by cloning a template tile under the VirtualBoard
 * object. The clones are kept in a grid array for world-position lookups, and the same component
 * drives the column and row coordinate labels around a focus square. Array entries stay null until
 * Start has run, so getTileWorldPos needs Start to have happened first.
 */
using UnityEngine;
using Garberex.Utility;
using Garberex.Const;
using Garberex.Data.Battle;

namespace Garberex.Battle.Onboard
{
  public class BoardTilesManager : SingletonMonoBehaviour<BoardTilesManager>
  {
    private BoardTile[,] tileArray = new BoardTile[9, 9];

    private readonly string[] colStringArray = new string[9]{
      "1", "2", "3", "4", "5", "6", "7", "8", "9"
    };

    private readonly string[] rowStringArray = new string[9]{
      "一", "二", "三", "四", "五", "六", "七", "八", "九"
    };

    private const float DESIGN_OFFSET_Y = -7f;

    [SerializeField]
    private BoardTile tileTemplate;
    [SerializeField]
    private UIPanel uiPanel;
    [SerializeField]
    private UILabel[] colLabelArray;
    [SerializeField]
    public UILabel[] rowLabelArray;

    public override void Awake()
    {
      base.Awake();
    }

    void Start()
    {
      initAtFirst();
    }

    private void initAtFirst()
    {
      // 盤面タイルを生成する

      const float BASE_X = -742f;
      const float BASE_Y = -736f;

      Transform parentTransform = VirtualBoard.Instance.gameObject.transform;

      // Rows 0–2 and 6–8 get the NariArea look, and rows 3–5 the NormalArea look.
      for (int y = 0; y < 9; y++)
      {
        float posY = 184 * y + BASE_Y;
        BoardTile.TileType tileType = BoardTile.TileType.NormalArea;
        if (y <= 2 || y >= 6)
        {
          tileType = BoardTile.TileType.NariArea;
        }

        for (int x = 0; x < 9; x++)
        {
          // These offsets put square (4,4) at the origin: 4 × 185.5 − 742 = 0 and 4 × 184 − 736 =
          // 0.
          float posX = x * 185.5f + BASE_X;

          GameObject obj = Instantiate(tileTemplate.gameObject);
          BoardTile tile = obj.GetComponent<BoardTile>();
          tile.transform.parent = parentTransform;
          tile.transform.localScale = Vector3.one;
          tile.transform.localPosition = new Vector3(posX, posY);

          tile.init(new GridPosition(x, y), tileType);
          
          tileArray[x, y] = tile;
        }
      }

      // The template is hidden only after all 81 clones are made, so the clones start active.
      tileTemplate.gameObject.SetActive(false);
    }

    public void enableStatic(bool enable)
    {
      uiPanel.widgetsAreStatic = enable;
    }

    public void updateFocus(GridPosition focusPos)
    {
      updatePosLabels(focusPos.x, focusPos.y);
    }

    /// <summary>
    /// Fills five column labels from index 8 − focusX + i and four row labels from 8 − focusY + i.
    /// focusX must be 4–8 and focusY 3–8 to keep the indices within 0–8. For example, focusX 4
    /// shows columns "5" to "9".
    /// </summary>
    private void updatePosLabels(int focusX, int focusY)
    {
      for (int i = 0; i < 5; i++)
      {
        colLabelArray[i].text = colStringArray[9 - focusX - 1 + i];
      }

      for (int i = 0; i < 4; i++)
      {
        rowLabelArray[i].text = rowStringArray[9 - focusY - 1 + i];
      }
    }

    public void clearPosLabels()
    {
      for(int i = 0; i < 5; i++)
      {
        colLabelArray[i].text = string.Empty;
      }

      for (int i = 0; i < 4; i++)
      {
        rowLabelArray[i].text = string.Empty;
      }
    }

    public Vector3 getTileWorldPos(GridPosition gridPos)
    {
      // 指定するマスの座標を返す

      BoardTile tile = tileArray[gridPos.x, gridPos.y];

      return tile.transform.position;
    }
  }
}
