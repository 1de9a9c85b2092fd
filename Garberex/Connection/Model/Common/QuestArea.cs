/*
 * A map area holding districts and coordinates; isEnableSelect decides whether it can be chosen.
 */
namespace Garberex.Connection.Model.Common
{
    public class QuestArea
    {
        public int              id;
        public string           name;
        public string           description;
        public bool             is_open;
        public int              symbol_id;
        public int              x;
        public int              y;
        public int              z;
        public QuestDistrict[]  districts;
        public string           map_image;

        /// <summary>
        /// True only when the area is open and has at least one district; a null or empty districts
        /// array gives false.
        /// </summary>
        public bool isEnableSelect {
            get {
                return this.is_open && (this.districts != null && 0 < this.districts.Length);
            }
        }
    }
}
