/*
 * Quest top data: the world tree, current selection ids, alerts, newly opened content at each
 * level, weekly and gacha events, and admob data.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class QuestTop
    {
        public QuestWorld[] worlds;
        public CurrentInfo  current;
        public Alert[]      alerts;
        public OpenNotificationInfo open_notifications;
        public EventsList   events;
        public AdMob        admob;

        /// <summary>
        /// 現在の選択対象
        /// </summary>
        public sealed class CurrentInfo
        {
            public int world_id;
            public int area_id;
            public int district_id;
            public int symbol_id;
        }

        /// <summary>
        /// 解放情報
        /// </summary>
        public sealed class OpenNotificationInfo
        {
            /// <summary>
            /// Opened content per level, from worlds down to quests and expenditions, with each
            /// level in its own array.
            /// </summary>
            public QuestWorld[] worlds;
            public QuestArea[]  areas;
            public QuestDistrict[] districts;
            public QuestStage[] stages;
            public Quest[] quests;
            public Expendition[] expenditions;
        }

        /// <summary>
        /// イベント情報
        /// </summary>
        public sealed class EventsList
        {
            public WeeklyEvent[]    weekly;
            public GachaEvent[]     gacha;
        }

        /// <summary>
        /// 週間イベント
        /// </summary>
        public sealed class WeeklyEvent
        {
            /// <summary>
            /// Maps the JSON key event, a C# keyword, onto eventData.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("event")]
            public QuestEvent       eventData;
            public QuestStage       stage;
        }
        
        /// <summary>
        /// ガチャイベント
        /// </summary>
        public sealed class GachaEvent
        {
            /// <summary>
            /// Uses the same event key mapping as WeeklyEvent; a gacha event also carries its quest
            /// gachas.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("event")]
            public QuestEvent       eventData;
            public QuestStage       stage;
            public QuestGacha[]     quest_gacha;
        }
        
        /// <summary>
        /// イベント情報
        /// </summary>
        public sealed class EventInfo
        {
            /// <summary>
            /// A flat event record keyed by stage id with banner, time strings and adventure id,
            /// unlike the QuestEvent-plus-stage shape above.
            /// </summary>
            public int id;
            public int quest_stage_id;
            public string name;
            public string banner;
            public string start_at;
            public string end_at;
            public string description;
            public int adventure_id;
        }
    }
}
