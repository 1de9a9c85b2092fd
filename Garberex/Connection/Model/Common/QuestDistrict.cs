/*
 * A district inside an area, holding stages and map coordinates.
 */
namespace Garberex.Connection.Model.Common
{
    public class QuestDistrict
    {
        public int          id;
        public string       name;
        public string       description;
        public bool         is_open;
        public int          x;
        public int          y;
        public int          z;
        public int          map_id;
        public QuestStage[] stages;
        
        /// <summary>
        /// Selectable only when open and holding at least one stage, whether or not any of those
        /// stages is open.
        /// </summary>
        public bool isEnableSelect {
            get {
                return this.is_open && (this.stages != null && 0 < this.stages.Length);
            }
        }
    }
}
