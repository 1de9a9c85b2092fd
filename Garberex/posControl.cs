/*
 * Every frame, pins this object to a fixed world position chosen by pos_type, overriding any other
 * movement. A value outside the four cases leaves the position untouched.
 */
using UnityEngine;

public class posControl : MonoBehaviour
{
	public enum posType
	{
		enemyBase,
		enemyAll,
		enemyLand,
		ally1,
		
	};
	
	public posType pos_type;
	
	void Start()
	{
	}
	
	void Update()
	{
		switch(pos_type)
		{
		case posType.enemyBase:
			transform.position = new Vector3(-0.46f, 4.6f, 0);
			break;
		case posType.enemyAll:
			transform.position = new Vector3(4.6f, 4.6f, 0);
			break;
		case posType.enemyLand:
			transform.position = new Vector3(-0.46f, 3.6f, 0);
			break;
		case posType.ally1:
			transform.position = new Vector3(-0.46f, 2f, 0);
			break;

		}
		
	}
}
