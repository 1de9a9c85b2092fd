using Garberex.Connection;
using Garberex.Connection.Model.Common;


namespace Garberex.Connection.Model {
	/***************************************************************/
	
    public class AchievementSet {
    }
	
	/***************************************************************/
}
