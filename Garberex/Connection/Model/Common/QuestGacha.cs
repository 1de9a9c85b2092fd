/*
 * A quest gacha tied to a quest id, with banner, images, description and routes.
 */
namespace Garberex.Connection.Model.Common
{
    public class QuestGacha
    {
        public int quest_id;
        public string banner;
        public string main_image;
        public string description;
        public QuestGachaRoute[] routes;
    }
}
