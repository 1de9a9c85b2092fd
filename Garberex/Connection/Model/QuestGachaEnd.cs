/*
 * Quest gacha result with the same core fields as QuestEnd, but arrays in place of lists and no
 * score or before_quest.
 */
using System.Collections.Generic;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    /// <summary>
    /// クエストガチャエンド
    /// </summary>
    public class QuestGachaEnd
    {
        public User          user;
        public int           exp;
        public int           coin;
        public Quest         quest;
        public Party         before_party;
        public Party         after_party;
        public Friend        helper;
        public Item          reward;
        public List<Item>    drops;
        public AdditionalDrop[] additional_drop;
        public int[]         new_acquired_items;
        public Achievement[] achievements;
        public string[]      messages;
        public QuestGacha    quest_gacha;
    }

    /// <summary>
    /// Declared directly in Garberex.Connection.Model, so the unqualified name AdditionalDrop binds
    /// here; Common.AdditionalDrop is a different type.
    /// </summary>
    public sealed class AdditionalDrop
    {
        public int cost;
        public Item[] items;
    }
}
