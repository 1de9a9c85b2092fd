/*
 * A top-level world containing areas; isEnableSelect decides whether it can be chosen.
 */
namespace Garberex.Connection.Model.Common
{
    /// <summary>
    /// ワールド情報
    /// </summary>
    public class QuestWorld
    {
        public int              id;
        public string           name;
        public string           description;
        public bool             is_open;
        public QuestArea[]      areas;
        public string           map_image;

        /// <summary>
        /// True only when the world is open and has at least one area; a null or empty areas array
        /// gives false.
        /// </summary>
        public bool isEnableSelect {
            get {
                return this.is_open && (this.areas != null && 0 < this.areas.Length);
            }
        }
    }
}
