/*
 * Generates a random puzzle position as a Kifu from a seed. generateKifu resets a pool of 38
 * non-king piece types and picks a 5×4 view window. It then places the enemy king, 0–5 enemy
 * pieces and 2–5 player pieces on empty squares inside that window, gives the player numOfTurn
 * non-pawn pieces in hand, and hands every piece left in the pool to the enemy. boardMatrix tracks
 * occupied squares, komaInfoList collects the output, and komaTypeList is the pool: draws remove
 * from it and rejected pawns return to it.
 */
using Garberex.Utility.NotEditor;
using System.Collections.Generic;
using Garberex.Const;
using Garberex.Data.Battle;
using Garberex.Utility;
using UnityEngine;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle.Onboard
{
  /// <summary>
  /// 盤面情報を生成する
  /// 詰将棋として不適切な場合も生成する可能性がある
  /// </summary>
  public class KifuGenerator : MonoBehaviour
  {
    private const int MIN_ENEMY_KOMA = 0;
    private const int MAX_ENEMY_KOMA = 5;
    private const int MIN_PLAYER_KOMA = 2;
    private const int MAX_PLAYER_KOMA = 5;

    private const float NARI_RATE = 0.2f;

    private GridRect senteRect = new GridRect(0, 0, 9, 3);
    private GridRect goteRect = new GridRect(0, 6, 9, 3);

    /// <summary>
    /// 生成した盤面情報を格納するリスト
    /// </summary>
    private KomaInfo[,] boardMatrix = new KomaInfo[9, 9];
    /// <summary>
    /// Output in placement order, one entry per added piece, including hand pieces, which never
    /// enter boardMatrix.
    /// </summary>
    private List<KomaInfo> komaInfoList = new List<KomaInfo>(16);

    /// <summary>
    /// コマのユニークIDカウンタ
    /// </summary>
    private int komaUniqueIdCounter;

    /// <summary>
    /// 配置する用いるコマ（盤上も持ち駒）のリスト
    /// </summary>
    private List<KomaType> komaTypeList;

    /// <summary>
    /// カメラに映っている範囲情報
    /// </summary>
    private GridRect viewRect;

    private void init()
    {
      for (int y = 0, count = boardMatrix.GetLength(1); y < count; y++)
      {
        for (int x = 0, count2 = boardMatrix.GetLength(0); x < count2; x++)
        {
          boardMatrix[x, y] = null;
        }
      }

      komaInfoList.Clear();

      // Ids restart at 1 on each generation, so they are unique only within one Kifu.
      komaUniqueIdCounter = 1;
      komaTypeList = new List<KomaType>
      {
        KomaType.KIN, KomaType.KIN, KomaType.KIN, KomaType.KIN,
        KomaType.GIN, KomaType.GIN, KomaType.GIN, KomaType.GIN,
        KomaType.KEIMA, KomaType.KEIMA, KomaType.KEIMA, KomaType.KEIMA,
        KomaType.KYOUSYA, KomaType.KYOUSYA, KomaType.KYOUSYA, KomaType.KYOUSYA,
        KomaType.HISYA, KomaType.HISYA,
        KomaType.KAKU, KomaType.KAKU,
        KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU,
        KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU, KomaType.FU,
        KomaType.FU, KomaType.FU
      };
    }

    /// <summary>
    /// 盤面状態を作成する
    /// 指し手（移動するコマ）は含めない
    /// 同じ盤面状態は生成しない
    /// </summary>
    /// <param name="numOfTurn">指し手まで出力する場合に指定。指し手は現状1手のみに対応しているが、将来複数手に対応できるのを見越して指し手の数を指定する</param>
    /// <returns></returns>
    public Kifu generateKifu(int randomSeed, int randomStep, int numOfTurn = 1)
    {
      // 事前に指定したシード値を使う場合は、ここで回数分記録捨てしないと同じ値が出やすくなる
      Random.seed = randomSeed;
      // Each Random.value call advances the seeded generator and the values are discarded. The
      // same seed with a different randomStep therefore yields a different position.
      for (int i = 0; i < randomStep; i++)
      {
        float dummy = Random.value;
        dummy += 1.0f;
      }

      init();

      Kifu kifu = new Kifu();

      // 現在のコマ情報を入れるデータをクリアしておく
      komaInfoList.Clear();

      viewRect = generateViewRect(generateFocusPos());
      // Focus is the last column and row inside the window, one less than the exclusive bounds
      // collectEmptyGrid scans. For example, a focus position of (2,5) gives window columns 2–6,
      // rows 5–8 and focus (6,8).
      kifu.focus.x = viewRect.xMax - 1;
      kifu.focus.y = viewRect.yMax - 1;

      // 敵玉は座標制約が厳しいので先に配置する
      KomaInfo randomKomaInfo = generateRandomKomaInfo(false, false, true);
      // The loop redraws while the king lands inside senteRect. Rejected kings never reach
      // boardMatrix, but every draw, including the first one above, consumes an id.
      do
      {
        randomKomaInfo = generateRandomKomaInfo(false, false, true);
      } while (senteRect.contains(randomKomaInfo.position));
      addKomaInfo(randomKomaInfo);

      // 敵の駒情報を生成し、盤上か持ち駒かに振り分ける
      int komaCount;
      komaCount = Random.Range(MIN_ENEMY_KOMA, (MAX_ENEMY_KOMA + 1));
      for (int i = 0; i < komaCount; i++)
      {
        randomKomaInfo = generateRandomKomaInfo(false);
        // A pawn sharing a column with a same-side pawn already listed goes back to the pool
        // instead of onto the board. A promoted pawn has another type, so it is neither rejected
        // nor matched.
        if (isNifu(randomKomaInfo))
        {
          depositKomaType(randomKomaInfo.koma_type);
        }
        else
        {
          addKomaInfo(randomKomaInfo);
        }
      }

      // 味方の駒情報を生成し、盤上か持ち駒かに振り分ける
      komaCount = Random.Range(MIN_PLAYER_KOMA, (MAX_PLAYER_KOMA + 1));
      for (int i = 0; i < komaCount; i++)
      {
        randomKomaInfo = generateRandomKomaInfo(true);
        if (isNifu(randomKomaInfo))
        {
          depositKomaType(randomKomaInfo.koma_type);
        }
        else
        {
          addKomaInfo(randomKomaInfo);
        }
      }

      // 指し手は現状1手のみに対応しているが、将来複数手に対応できるのを見越して指し手の数を引数に指定できるようにはしておく
      for (int i = 0; i < numOfTurn; i++)
      {
        // 指し手に用いるコマは味方の持ち駒とする
        addKomaInfo(generateRandomKomaInfo(true, true));
      }

      // 残り駒は敵持ち駒にして配置する
      List<KomaInfo> dropKoma = collectRemainedKomasAsEnemyMochigoma();
      // With the default single move, at most 11 pool pieces are drawn and kept, so at least 27
      // remain for the enemy's hand.
      foreach (KomaInfo komaInfo in dropKoma)
      {
        addKomaInfo(komaInfo);
      }

      kifu.komas = komaInfoList.ToArray();

      return kifu;
    }

    /// <summary>
    /// Hand pieces go only into the list. A board piece landing on an occupied square is still
    /// listed, but it is logged and left out of boardMatrix, which keeps the first occupant.
    /// </summary>
    public void addKomaInfo(KomaInfo komaInfo)
    {
      komaInfoList.Add(komaInfo);
      if (!komaInfo.mochigoma)
      {
        if (boardMatrix[komaInfo.position.x, komaInfo.position.y] == null)
        {
          boardMatrix[komaInfo.position.x, komaInfo.position.y] = komaInfo;
        }
        else
        {
          Debug.LogError("盤面に既にコマが存在します。座標生成にエラーの可能性があります");
        }
      }
    }

    /// <summary>
    /// Checks only pieces already listed; the piece under test is not yet in komaInfoList.
    /// </summary>
    private bool isNifu(KomaInfo komaInfo)
    {
      if (komaInfo.koma_type != KomaType.FU)
      {
        return false;
      }

      foreach (KomaInfo info in komaInfoList)
      {
        // 同じ陣形、同じ列に FU が存在する場合
        if (info.koma_type == KomaType.FU && info.sente == komaInfo.sente && komaInfo.position.x == info.position.x)
        {
          return true;
        }
      }

      return false;
    }

    private GridPosition generateFocusPos()
    {
      GridPosition ret = new GridPosition();
      // Columns 0–4 keep the 5-wide window inside 9 columns, and rows 0–5 keep the 4-tall window
      // inside 9 rows.
      ret.x = Random.Range(0, 5);  // 0, 1, 2, 3, 4;
      if (Random.Range(0, 2) == 0)
      {
        ret.y = 5;  // 50% で、敵陣付近
      }
      else
      {
        ret.y = Random.Range(0, 6); // 0, 1, 2, 3, 4, 5;
      }

      return ret;
    }

    private GridRect generateViewRect(GridPosition focusPos)
    {
      GridRect viewRect = new GridRect();
      viewRect.x = focusPos.x;
      viewRect.y = focusPos.y;
      viewRect.width = 5;
      viewRect.height = 4;

      return viewRect;
    }

    /// <summary>
    /// 表示範囲内で空いている座標リストを返す（全て）
    /// </summary>
    private GridPosition[] collectEmptyGrid(bool isSente, int execludeRows)
    {
      // Player pieces lose the excluded rows at the high-y end, and enemy pieces lose them at row
      // 0. For example, a player KEIMA with window rows 5–8 gets endY = min(9, 7) = 7, so only
      // rows 5 and 6 are open to it.
      int startY, endY;
      if (isSente)
      {
        startY = viewRect.y;
        endY = Mathf.Min(viewRect.yMax, (9 - execludeRows));
      }
      else
      {
        startY = Mathf.Max(viewRect.y, execludeRows);
        endY = viewRect.yMax;
      }

      List<GridPosition> emptyViewPosArray = new List<GridPosition>(81);

      int startX, endX;
      startX = viewRect.x;
      endX = viewRect.xMax;

      for (int x = startX; x < endX; x++)
      {
        for (int y = startY; y < endY; y++)
        {
          if (boardMatrix[x, y] == null)
          {
            emptyViewPosArray.Add(new GridPosition(x, y));
          }
        }
      }

      return emptyViewPosArray.ToArray();
    }

    /// <summary>
    /// Picks uniformly among the empty squares in the window; when none is free it logs a warning.
    /// </summary>
    private GridPosition drawEmptyViewPos(bool isSente, int execludeRows)
    {
      GridPosition[] emptyViewGridPosArray = collectEmptyGrid(isSente, execludeRows);
      if (emptyViewGridPosArray.Length == 0)
      {
        Debug.LogWarning("表示エリア内に空いている場所がありません");
      }

      return emptyViewGridPosArray[Random.Range(0, emptyViewGridPosArray.Length)];
    }

    /// <summary>
    /// Hand draws skip FU indices, so the player's hand piece is never a pawn. The drawn type is
    /// removed from the pool either way.
    /// </summary>
    public KomaType withdrawKomaType(bool isMochigoma = false)
    {
      if (komaTypeList.Count == 0)
      {
        Debug.LogWarning("抽選用のコマが残っていません");
      }

      int index;
      if (isMochigoma)
      {
        List<int> mochigomaIndexList = new List<int>(40);

        for (int i = 0, count = komaTypeList.Count; i < count; i++)
        {
          if (komaTypeList[i] == KomaType.FU)
          {
            continue;
          }

          mochigomaIndexList.Add(i);
        }

        // With only pawns left, it returns KomaType.NONE and removes nothing.
        if (mochigomaIndexList.Count == 0)
        {
          Debug.LogError("抽選用のコマに歩以外がありません");
          return KomaType.NONE;
        }

        index = mochigomaIndexList[Random.Range(0, mochigomaIndexList.Count)];
      }
      else
      {
        index = Random.Range(0, komaTypeList.Count);
      }

      KomaType ret = komaTypeList[index];
      komaTypeList.RemoveAt(index);

      return ret;
    }

    /// <summary>
    /// Promoted types are mapped back through KomaNariReverseDic, so a promoted piece returns to
    /// the pool as its base type.
    /// </summary>
    public void depositKomaType(KomaType komaType)
    {
      KomaType reverse;
      if (ConstKoma.KomaNariReverseDic.TryGetValue(komaType, out reverse))
      {
        komaTypeList.Add(reverse);
      }
      else
      {
        komaTypeList.Add(komaType);
      }
    }

    public KomaType[] withdrawAllKomas()
    {
      KomaType[] ret = komaTypeList.ToArray();
      komaTypeList.Clear();

      return ret;
    }

    /// <summary>
    /// This local list is separate from the field of the same name; generateKifu adds its entries
    /// to the field through addKomaInfo. Each entry gets a fresh id and keeps a default position.
    /// </summary>
    public List<KomaInfo> collectRemainedKomasAsEnemyMochigoma()
    {
      List<KomaInfo> komaInfoList = new List<KomaInfo>(40);
      
      KomaType[] komaTypes = withdrawAllKomas();

      foreach (KomaType komaType in komaTypes)
      {
        KomaInfo komaInfo = new KomaInfo();
        komaInfo.koma_id = komaUniqueIdCounter++;
        komaInfo.koma_type = komaType;
        komaInfo.sente = false;
        komaInfo.mochigoma = true;

        komaInfoList.Add(komaInfo);
      }

      return komaInfoList;
    }

    public KomaInfo generateRandomKomaInfo(bool isSente, bool isMochigoma = false, bool isOU = false)
    {
      KomaInfo komaInfo = new KomaInfo();
      komaInfo.koma_id = komaUniqueIdCounter++;
      komaInfo.sente = isSente;

      // The king's type is fixed and takes nothing from the pool.
      if (isOU)
      {
        komaInfo.koma_type = KomaType.OU;
      }
      else if (!isSente && isMochigoma)
      {
        // An enemy hand piece requested here only logs, and koma_type keeps its default.
        Debug.LogError("敵の持ち駒は残りのコマ全てになるので、ここにくるのはバグ");
      }
      else
      {
        komaInfo.koma_type = withdrawKomaType(isMochigoma);
      }

      if (isMochigoma)
      {
        komaInfo.mochigoma = true;
      }
      else
      {
        komaInfo.mochigoma = false;

        // 敵の香車と歩兵 / 敵と味方の桂馬は配置制限が増えるので事前に指定しておく
        int execludeRows = 0;
        // Any other type, the king included, may use every row of the window.
        switch (komaInfo.koma_type)
        {
          case KomaType.KYOUSYA:
          case KomaType.FU:
            execludeRows = 1;
            break;
          case KomaType.KEIMA:
            execludeRows = 2;
            break;
        }

        komaInfo.position = drawEmptyViewPos(isSente, execludeRows);

        // 敵が表示範囲の下 2 行より上に来た場合は一度だけ引き直す
        if (!isSente && komaInfo.position.y < viewRect.yMax - 2)
        {
          // Only one redraw is made, so an enemy piece can still end up higher. For example, with
          // window rows 2–5, yMax is 6, and a first draw in row 2 or 3 is redrawn.
          komaInfo.position = drawEmptyViewPos(isSente, execludeRows);
        }
      }

      // Runs after the position is fixed, because promotion depends on where the piece stands.
      nariRandomizer(komaInfo);

      return komaInfo;
    }
    
    private void nariRandomizer(KomaInfo komaInfo)
    {
      if (komaInfo.mochigoma)
      {
        // 持ち駒のコマは成っていない
        return;
      }

      KomaType nari;
      if (!ConstKoma.KomaNariDic.TryGetValue(komaInfo.koma_type, out nari))
      {
        // もともと成りコマは成れない
        return;
      }

      bool isNari = false;
      bool isInEnemy = false;

      // A player piece counts as in enemy camp inside goteRect, and an enemy piece inside
      // senteRect.
      if (komaInfo.sente)
      {
        isInEnemy = goteRect.contains(komaInfo.position);
      }
      else
      {
        isInEnemy = senteRect.contains(komaInfo.position);
      }

      // 敵陣にいるコマと飛車・角は成りを抽選する
      if (isInEnemy || komaInfo.koma_type == KomaType.HISYA || komaInfo.koma_type == KomaType.KAKU)
      {
        if (komaInfo.koma_type == KomaType.KEIMA)
        {
          // 桂馬は端二行は成らないと行き場がないので必然
          if (komaInfo.sente)
          {
            if (komaInfo.position.y >= 7)
            {
              isNari = true;
            }
          }
          else
          {
            if (komaInfo.position.y < 2)
            {
              isNari = true;
            }
          }
        }
        else if (komaInfo.koma_type == KomaType.FU || komaInfo.koma_type == KomaType.KYOUSYA)
        {
          // 歩兵・香車は最下行にくる場合は成る必然
          if (komaInfo.sente)
          {
            if (komaInfo.position.y == 8)
            {
              isNari = true;
            }
          }
          else
          {
            if (komaInfo.position.y == 0)
            {
              isNari = true;
            }
          }
        }

        // Pieces not forced to promote do so with probability NARI_RATE, 0.2. For example, a
        // player GIN inside goteRect becomes its KomaNariDic promoted type one time in five on
        // average.
        if (!isNari)
        {
          float randomResult = Random.value;
          if (randomResult < NARI_RATE)
          {
            isNari = true;
          }
        }

        if (isNari)
        {
          komaInfo.koma_type = nari;
        }
      }
    }

  }
}
