// Stand-in for UnityEngine.UI (engine stand-in; no rendering): Graphic and Text holding their values.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        internal virtual void SetAllDirty() { }
    }
    public abstract class MaskableGraphic : Graphic { }
    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;
        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; SetAllDirty(); } }
    }
}
