/*
 * Picks the sprite for one board square from its tile type and the parity of its grid coordinates.
 * It then sizes the NGUI sprite to that sprite's own width and height in its atlas.
 */
using UnityEngine;
using Garberex.Const;
using Garberex.Data.Battle;

namespace Garberex.Battle.Onboard
{
  public class BoardTile : MonoBehaviour
  {
    public enum TileType
    {
      NormalArea = 0,
      NariArea,
      MochigomaArea
    }

    [SerializeField]
    private UISprite tileSprite;

    private string currentSpriteName;

    private string[] normalAreaSpriteNames = new string[] { "mas_unNari", "mas_unNari" };
    private string[] nariAreaSpriteNames = new string[] { "mas_Nari", "mas_Nari" };
    private string[] mochigomaAreaSpriteNames = new string[] { "mas_unNari", "mas_unNari" };

    public void init(GridPosition gridPos, TileType tileType)
    {
      // Gives 0 or 1 from coordinate parity. For example, (3,4) gives (0 + 1) % 2 = 1. Each name
      // array holds two entries, so either index is valid.
      int colorIndex = (gridPos.y % 2 + gridPos.x % 2) % 2;

      switch (tileType)
      {
        case TileType.NormalArea:
          currentSpriteName = normalAreaSpriteNames[colorIndex];
          break;
        case TileType.NariArea:
          currentSpriteName = nariAreaSpriteNames[colorIndex];
          break;
        case TileType.MochigomaArea:
          currentSpriteName = mochigomaAreaSpriteNames[colorIndex];
          break;
        // An unknown type only logs, and currentSpriteName keeps whatever an earlier init call
        // set.
        default:
          Debug.LogWarning("不明な TileType: " + tileType);
          break;
      }

      tileSprite.spriteName = currentSpriteName;
      tileSprite.width = tileSprite.atlas.GetSprite(currentSpriteName).width;
      tileSprite.height = tileSprite.atlas.GetSprite(currentSpriteName).height;
    }
  }
}
