/*
 * Holds battle settings, some set per instance in the inspector and some static. In non-debug
 * builds Awake overwrites the inspector fields with fixed values.
 */
using UnityEngine;
using Garberex.Utility;

namespace Garberex.Battle
{
	public class BattleConfig : SingletonMonoBehaviour<BattleConfig>
	{
		/// <summary>
		/// trueならストーリー用操作ガイドを表示しない(ノーマルダンジョン)
		/// </summary>
		public bool isGuideDisabled = true;

		/// <summary>
		/// 敵の与ダメ倍率　テスト用
		/// </summary>
		public float enemyAttackDamageMultiplier = 1.0f;
		/// <summary>
		/// Static fields are shared across scenes and are not reset by Awake.
		/// </summary>
		public static bool isGeneratingKifu = false;


		public static bool isDebugMenuEnabled = false;

		public static int KomaStyle = 0;
		/// <summary>
		/// The enum only defines values 1 and 3.
		/// </summary>
		public enum style
		{
			MARUGOMA = 1,
			ANIMAL = 3
		}
		[SerializeField]
		public UIAtlas komaTypeA;
		[SerializeField]
		public UIAtlas komaTypeB;
		[SerializeField]
		public UIAtlas komaTypeC;

		public override void Awake()
		{
			base.Awake();

			bool isDebug = UnityEngine.Debug.isDebugBuild;
			// Outside debug builds the inspector values are ignored, so the guide stays disabled
			// and enemy damage stays at 1.0.
			if (!isDebug) {
				initForNonDebug ();
			}
		}


		private void initForNonDebug()
		{
			isGuideDisabled = true;
			enemyAttackDamageMultiplier = 1.0f;
		}
	}
}
