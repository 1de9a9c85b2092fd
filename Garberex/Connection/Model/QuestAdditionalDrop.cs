/*
 * Items from an additional quest drop, newly acquired item ids and the user.
 */
using System.Collections.Generic;
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class QuestAdditionalDrop
    {
        public List<Item> drops;
        public int[] new_acquired_items;
        public User user;
    }
}
