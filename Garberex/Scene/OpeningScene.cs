/*
 * Plays the opening movie. Start loads the movie prefab from an asset bundle and adds it under the
 * container. When playback ends, it loads the home scene if the tutorial is done or absent, and
 * otherwise advances the tutorial. isReady is set at the end of Start whether or not a movie was
 * found.
 */
using UnityEngine;
using System.Collections;
using Garberex.Utility;
using Garberex.Tutorial;

namespace Garberex.Scene {
	/// <summary>
	/// スプラッシュシーン
	/// </summary>
	public class OpeningScene : SceneRoot<OpeningScene>
	{
		/// <summary>
		/// オープニングムービーAssetBundleのパス
		/// </summary>
		private const string MOVIE_ASSET_BUNDLE_NAME	= "assets/bundle/tutorial/Garberex_op/prefab/Garberex_op.unity3d";
		/// <summary>
		/// オープニングムービーAssetName
		/// </summary>
		private	const string MOVIE_ASSET_NAME			= "Garberex_op";
		/// <summary>
		/// 再生ムービー格納用GameObject
		/// </summary>
		[SerializeField]
		private	GameObject _PlayMovieContainer = default;

		/// <summary>
		/// Start
		/// </summary>
		private IEnumerator Start()
		{
			var target_movie = default(Script_SpriteStudio_PartsRoot);

			if( _PlayMovieContainer )
			{
				var target_prefab = default(GameObject);

				var operation = AssetBundleManager.LoadAssetAsync( MOVIE_ASSET_BUNDLE_NAME, MOVIE_ASSET_NAME, typeof( GameObject ) );
				// If no load operation is returned, target_prefab stays null.
				if( null != operation )
				{
					yield return operation;
					target_prefab = operation.GetAsset<GameObject>();
				}

				var target_obj = NGUITools.AddChild( _PlayMovieContainer, target_prefab );
				if( target_obj )
				{
					target_movie = target_obj.GetComponent<Script_SpriteStudio_PartsRoot>();
				}
			}

			// Without a movie component no end handler is attached, so neither the scene change
			// nor the tutorial step happens here.
			if( null != target_movie )
			{
				target_movie.FunctionPlayEnd += ( obj ) =>
				{
					Debug.Log( "finish play movie." );

					// A missing TutorialManager counts as a finished tutorial.
					if( null == SingletonMonoBehaviour<TutorialManager>.Instance || SingletonMonoBehaviour<TutorialManager>.Instance.isDone )
					{
						if( SingletonMonoBehaviour<SceneLoader>.Instance )
						{
							SingletonMonoBehaviour<SceneLoader>.Instance.loadScene( "HomeScene", SceneLoader.TransitType.BlackSlide );
						}
					}
					else
					{
						SingletonMonoBehaviour<TutorialManager>.Instance.NextStep();
					}

					return false;
				};
			}

			isReady = true;
		}

	}
}
