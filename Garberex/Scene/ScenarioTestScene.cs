/*
 * Builds a scrollable list of clickable labels, one per entry in sceneName, and on click turns the
 * entry into an adventure id and loads ScenarioScene with it. Start instantiates and wires every
 * label, lays out the grid, waits one frame and then sets isReady.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Garberex.Scene
{
	public class ScenarioTestScene : SceneRoot<ScenarioTestScene>
	{
		[SerializeField]
		public List<string> sceneName;

		[SerializeField]
		public UIScrollView scrollview;

		[SerializeField]
		public GameObject prefabLabel;

		// Use this for initialization
		IEnumerator Start () {

			UIGrid grid = scrollview.gameObject.GetComponentInChildren<UIGrid>();

			int idx = 0;
			foreach(var name in sceneName)
			{
				GameObject obj = GameObject.Instantiate(prefabLabel) as GameObject;
				UILabel label = obj.GetComponent<UILabel>();
				label.name = "label"+idx;
				// Reparenting keeps the world transform, so position and scale are reset to let
				// the grid place each label itself.
				label.transform.parent = grid.transform;
				label.transform.localPosition = new Vector3(0f, 0f, 0f);
				label.transform.localScale = new Vector3(1f, 1f, 1f);
				
				label.text = name;
				UIButton btn = obj.GetComponent<UIButton>();
			
				// The delegate finds OnClick by name and carries this entry's name as its string
				// argument.
				EventDelegate eveDelg = new EventDelegate(this, "OnClick");
				eveDelg.parameters[0].value = name;
				btn.onClick.Add(eveDelg);

				++idx;
			}

			grid.Reposition();
			scrollview.ResetPosition();

			yield return 0;

			isReady = true;
		}
		
		// Update is called once per frame
		void Update () {
		}
		
		public void OnClick(string name)
		{
			Debug.Log("goto scenario = " + name);
			clearHistory();

            if(SceneLoader.Instance)
            {
                // Every "SC" is removed before parsing, e.g. "SC12" gives 12; if the rest is not
                // an integer nothing loads, though the history was already cleared.
                string tempId = name.Replace("SC", string.Empty);
                int advId = 0;
                if (int.TryParse(tempId, out advId))
                {
                    ScenarioScene.SceneParam param = new ScenarioScene.SceneParam()
                    {
                        adventure_id = advId
                    };
                    
                    SceneLoader.Instance.loadScene("ScenarioScene", param, SceneLoader.TransitType.BlackSlide);
                }
            }
		}
	}
}
