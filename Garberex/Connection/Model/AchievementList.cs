/*
 * Holds a response's achievements as one Achievement array in a single object.
 */
using Garberex.Connection;
using Garberex.Connection.Model.Common;
using UnityEngine;

namespace Garberex.Connection.Model {
	/***************************************************************/
	
    public class AchievementList {
        public Achievement[] achievements;
    }
	
	/***************************************************************/
}
