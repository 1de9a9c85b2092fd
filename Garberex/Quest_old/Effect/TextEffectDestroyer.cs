using UnityEngine;

namespace Garberex.Quest_old.Effect
{
	public class TextEffectDestroyer : MonoBehaviour
	{
		// Use this for initialization
		void Start ()
		{
	
		}
	
		// Update is called once per frame
		void Update ()
		{
	
		}

		/// <summary>
		/// Destroys the whole GameObject this component sits on, children included.
		/// </summary>
		public void completeAndDestroyHandler ()
		{
			Destroy (gameObject);
		}
	}
	
}
