/*
 * One area together with its stages.
 */
using Garberex.Connection.Model.Common;

namespace Garberex.Connection.Model
{
    public class QuestStages
    {
        public QuestArea area;
        public QuestStage[] stages;
    }
}
