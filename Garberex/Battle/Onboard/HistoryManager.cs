/*
 * Records board actions as a last-in, first-out stack of History entries and hands them back
 * either one at a time or as a run of consecutive entries from the same side. Each push helper
 * fills only the fields its action needs. Moves and drops set source and destination, promotion
 * sets the resulting piece type, and capture sets source and the captured piece's type. Fields a
 * helper leaves unset keep their defaults, and the equality checks still compare them.
 */
using Garberex.Utility.NotEditor;
using System.Collections.Generic;
using Garberex.Const;
using Garberex.Data.Battle;

namespace Garberex.Battle.Onboard
{
  public class HistoryManager
  {
    public enum ActionType
    {
      MOVE = 0,
      DROP,
      NARI,
      CAPTURE
    }

    public class History
    {
      public ActionType actionType;
      public Koma koma;
      public bool isSente;
      public GridPosition srcPosition;
      public GridPosition destPosition;
      public KomaType komaType;

      public override string ToString()
      {
        return string.Format("actionType: {0}, komaType: {1}, isSente: {2}, srcPosition {3}, destPosition {4}, koma: {5}", new object[] {
          actionType, komaType, isSente, srcPosition, destPosition, koma
        });
      }

      /// <summary>
      /// Compares every field, source position included, so for DROP entries this can be false
      /// where the == operator returns true.
      /// </summary>
      public override bool Equals(object obj)
      {
        if (obj == null)
        {
          return false;
        }

        History history = obj as History;
        if ((object)history == null)
        {
          return false;
        }

        return (actionType == history.actionType && koma == history.koma && isSente == history.isSente &&
          srcPosition == history.srcPosition && destPosition == history.destPosition && komaType == history.komaType);
      }

      public bool Equals(History b)
      {
        if ((object)b == null)
        {
          return false;
        }

        return (actionType == b.actionType && koma == b.koma && isSente == b.isSente && srcPosition == b.srcPosition && destPosition == b.destPosition && komaType == b.komaType);
      }

      /// <summary>
      /// XORs every field except actionType; koma must be non-null here.
      /// </summary>
      public override int GetHashCode()
      {
        return koma.GetHashCode() ^ isSente.GetHashCode() ^ srcPosition.GetHashCode() ^ destPosition.GetHashCode() ^ komaType.GetHashCode();
      }

      /// <summary>
      /// Entries must share an action type first. A DROP then ignores srcPosition, while every
      /// other type compares all remaining fields.
      /// </summary>
      public static bool operator ==(History a, History b)
      {
        if (object.ReferenceEquals(a, b))
        {
          return true;
        }
        if ((object)a == null || (object)b == null)
        {
          return false;
        }

        if (a.actionType == b.actionType)
        {
          if (a.actionType == ActionType.DROP)
          {
            return (a.koma == b.koma && a.isSente == b.isSente &&
              a.destPosition == b.destPosition && a.komaType == b.komaType);
          }
          else
          {
            return (a.koma == b.koma && a.isSente == b.isSente && a.srcPosition == b.srcPosition &&
              a.destPosition == b.destPosition && a.komaType == b.komaType);
          }
        }

        return false;
      }

      public static bool operator !=(History a, History b)
      {
        return !(a == b);
      }
    }

    private Stack<History> stack = new Stack<History>();

    public void pushHistory(History history)
    {
      stack.Push(history);
    }

    /// <summary>
    /// komaType stays at its default for moves, yet the Equals and == checks still compare it.
    /// </summary>
    public void pushMove(Koma koma, bool isSente, GridPosition srcPosition, GridPosition destPosition)
    {
      History history = new History();
      history.actionType = ActionType.MOVE;
      history.koma = koma;
      history.isSente = isSente;
      history.srcPosition = srcPosition;
      history.destPosition = destPosition;

      stack.Push(history);
    }

    public void pushMochigomaDrop(Koma koma, bool isSente, GridPosition srcPosition, GridPosition destPosition)
    {
      History history = new History();
      history.actionType = ActionType.DROP;
      history.koma = koma;
      history.isSente = isSente;
      history.srcPosition = srcPosition;
      history.destPosition = destPosition;
      
      stack.Push(history);
    }

    public void pushNari(Koma koma, bool isSente, KomaType komaType)
    {
      History history = new History();
      history.actionType = ActionType.NARI;
      history.koma = koma;
      history.isSente = isSente;
      history.komaType = komaType;

      stack.Push(history);
    }

    /// <summary>
    /// komaType is read from koma.info, so koma must be non-null with info set.
    /// </summary>
    public void pushCapture(Koma koma, bool isSente, GridPosition srcPosition)
    {
      History history = new History();
      history.actionType = ActionType.CAPTURE;
      history.koma = koma;
      history.isSente = isSente;
      history.srcPosition = srcPosition;
      history.komaType = koma.info.koma_type;

      stack.Push(history);
    }

    /// <summary>
    /// Pops the top entry, then keeps popping while the next entry has the same isSente, and
    /// returns them newest first. For example, with isSente values true, false, false from bottom
    /// to top, it returns the two false entries and leaves the true one. An empty stack gives an
    /// empty list plus a warning.
    /// </summary>
    public List<History> popGroup()
    {
      List<History> histories = new List<History>();
      if (stack.Count == 0)
      {
        Debug.LogWarning(this.GetType().FullName + " 履歴がありません");
        return histories;
      }

      histories.Add(stack.Pop());
      while (stack.Count > 0 && histories[0].isSente == stack.Peek().isSente)
      {
        histories.Add(stack.Pop());
      }

      return histories;
    }

    /// <summary>
    /// Returns null, with a warning, when the stack is empty.
    /// </summary>
    public History pop()
    {
      if (stack.Count == 0)
      {
        Debug.LogWarning(this.GetType().FullName + " 履歴がありません");
        return null;
      }

      return stack.Pop();
    }

    public void clear()
    {
      stack.Clear();
    }
  }
}
