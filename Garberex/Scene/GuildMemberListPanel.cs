/*
 * Holds a MonoBehaviour whose constructor, lifecycle methods and button handlers all have empty
 * bodies, so it does nothing.
 */
using Garberex.Connection;
using Garberex.Connection.Service;
using Garberex.UI;
using UnityEngine;

namespace Garberex.Scene
{
	public class GuildMemberListPanel : MonoBehaviour
	{
		public GuildMemberListPanel()
		{
		}

		private void Start()
		{
		}

		public void OnEnable()
		{
		}

		public void OnDisable()
		{
		}

		public void onCloseButton()
		{
		}

		public void onClickButton()
		{
		}
	}
}
