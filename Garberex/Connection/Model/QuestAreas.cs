/*
 * Wraps an array of QuestArea entries.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class QuestAreas
    {
        /// <summary>
        /// エリア一覧
        /// </summary>
        public QuestArea[]  areas;
    }
}
