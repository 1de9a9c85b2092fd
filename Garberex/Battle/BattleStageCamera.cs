/*
 * Drives a Unity camera along a looping 3D stage. init puts the camera and a stage view under one
 * parent and assigns render layers. It also clones that view onto a separate layer, so objects
 * moved into the clone are drawn only by a second camera into a render texture. moveForwardCR and
 * moveToBattlePosCR are coroutines that ease the camera's local pose with SmoothStep; they share
 * the isMoving flag, so only one runs at a time. Forward moves wrap z by loopLength and carry the
 * placeholder with them, while the shake section jitters the camera around a saved point until
 * stopShake puts it back.
 */
using UnityEngine;
using DG.Tweening;
using Debug = Garberex.Utility.NotEditor.Debug;
using System.Collections;
using System.Collections.Generic;

namespace Garberex.Battle
{
	/// <summary>
	/// バトルステージ上のカメラ。
	/// </summary>
	public class BattleStageCamera : MonoBehaviour {
		/// <summary>
		/// Layer names passed to LayerMask.NameToLayer; each must be defined in the project's layer
		/// settings, since NameToLayer returns -1 for an unknown name.
		/// </summary>
		private const string BATTLE_STAGE_LAYER_NAME = "BattleStage";
		private const string STAGE_ENEMY_LAYER_NAME = "StageEnemy";
		private const string VANISHING_ENEMY = "VanishingEnemy";

		[SerializeField]
		public GameObject view3dObject { get; private set; }

		[SerializeField]
		private bool isAutoForward = false;
		[SerializeField]
		private float loopLength;
		[SerializeField]
		private float currentSpeed = 1;
		private float directionZ = 1; // = 1: forward, -1: backward.

		/// <summary>
		/// Clone of the stage view that init places on the VanishingEnemy layer;
		/// moveSspjToVanishingLayer re-parents objects under it so that only the vanishing camera
		/// draws them.
		/// </summary>
		private GameObject view3dObjectForVanishing;
		[SerializeField]
		private GameObject testSspjPrefab;

		/// <summary>
		/// Working position for moveTest; only its z is rewritten, and x and y keep the values
		/// captured in Awake or init.
		/// </summary>
		private Vector3 cameraPos;
		/// <summary>
		/// Captured in Awake and again in init after re-parenting, so it is expressed in the new
		/// parent's space; the forward move, wrap limit and placeholder all measure from it.
		/// </summary>
		private Vector3 initialCameraPos;
		private Vector3 initialCameraAngles;
		private float startZ;
		/// <summary>
		/// Distance travelled by moveTest, kept in [0, loopLength) by the modulo; init resets it to
		/// 0.
		/// </summary>
		private float currentLength; // Length from camera position.
		/// <summary>
		/// Extra distance beyond the end of a forward move at which the placeholder is placed, so
		/// the placeholder stays ahead of where the camera stops.
		/// </summary>
		private float entountDeltaZ = 0.4300003f;
		/// <summary>
		/// Camera height that a forward move descends to when the placeholder is enabled.
		/// </summary>
		private float encountPosY = -0.72f;

		public float forwardSpeedMultiplier;

		#region バトル中のカメラ設定
		/// <summary>
		/// Targets that moveToBattlePosCR eases toward: y -0.95, z shifted by battleCameraDeltaZ,
		/// pitch 3.73 degrees, viewport y 0.39 and field of view 30; the two default values are the
		/// fixed start points for field of view and viewport y.
		/// </summary>
		private float battleCameraY = -0.95f;
		private float battleCameraDeltaZ = -0.8199997f; // あんまり小さすぎるとホログラムが見えなくなるので、エフェクトの大きさも考慮しつつ、ある程度大きい値にしておく
		private float battleCameraAngleX = 3.73f;
		private float battleCameraViewRectY = 0.39f;
		private float battleCameraFOV = 30;
		private float defaultCameraViewRectY = 0;
		private float defaultCameraFOV = 60;
		/// <summary>
		/// 現在の子のリストを記録しておく。
		/// parentを変更した際にattachされているものが消えないように。
		/// </summary>
		private List<Transform> cameraChildrenList = new List<Transform>();
		/// <summary>
		/// Pose captured at the start of a forward battle move; the reverse move reuses
		/// encountCameraAngles as its pitch, so a forward move has to run before a reverse one.
		/// </summary>
		private Vector3 encountCameraPos;
		private Vector3 encountCameraAngles;
		#endregion // バトル中のカメラ設定

		public RenderTexture enemyRenderTexture { get; private set; }
		public GameObject sspjPlaceHolder { get; private set; }
		public Camera stageCamera { get; private set; }
		public Camera vanishingCamera { get; private set; }
		public GameObject vanishingCameraObject { get; private set; }
		/// <summary>
		/// True for the whole run of a movement coroutine; a second call made meanwhile logs a
		/// warning and ends at once.
		/// </summary>
		public bool isMoving { get; private set; }

		/// <summary>
		/// Captures the starting pose for standalone use; init captures it again once the camera
		/// has a new parent.
		/// </summary>
		private void Awake() {
			stageCamera = GetComponent<Camera>();
			initialCameraPos = this.cameraPos = transform.localPosition;
			initialCameraAngles = transform.localEulerAngles;
			startZ = transform.localPosition.z;

			// Only a scene that has a view object and isAutoForward set runs the looping demo
			// sequence.
			if (view3dObject != null && isAutoForward) {
				StartCoroutine(startTestCR());
			}
		}

		/// <summary>
		/// Demo loop that builds a bare parent and runs init, which clears isAutoForward so Update
		/// stops driving moveTest. It then places a sample object and forever alternates plain and
		/// placeholder forward moves with battle-pose moves in and out. Each step is awaited, so
		/// the isMoving guard never trips here.
		/// </summary>
		private IEnumerator startTestCR() {
			GameObject stageParent = new GameObject();
			init(this.view3dObject, stageParent, null);
			placeTestSspj();

			// 確認用CR。
			yield return new WaitForSeconds(1f);

			while (true) {
				yield return StartCoroutine(moveForwardCR(10f, 1f, false));
				yield return StartCoroutine(moveForwardCR(10f, 1f, true));
				yield return new WaitForSeconds(0.5f);
				yield return StartCoroutine(moveToBattlePosCR(0.5f, false));
				yield return new WaitForSeconds(1f);
				yield return StartCoroutine(moveToBattlePosCR(0.5f, true));
				yield return new WaitForSeconds(1f);
			}
		}

		/// <summary>
		/// Must run before the movement coroutines, because they use sspjPlaceHolder and
		/// initialCameraPos set here. enemyRenderTexture is only stored, for the vanishing camera
		/// created later.
		/// </summary>
		public void init(GameObject view3dObject, GameObject stageParent, RenderTexture enemyRenderTexture) {
			this.isAutoForward = false;
			this.currentLength = 0;
			this.enemyRenderTexture = enemyRenderTexture;

			// Assigning a parent keeps world position, so localPosition changes here; that is why
			// the pose is read again just below.
			transform.parent = stageParent.transform;

			view3dObject.transform.parent = stageParent.transform;
			view3dObject.transform.localScale = Vector3.one;
			view3dObject.transform.localPosition = Vector3.zero;
			this.view3dObject = view3dObject;

			initialCameraPos = this.cameraPos = transform.localPosition;
			initialCameraAngles = transform.localEulerAngles;
			startZ = transform.localPosition.z;

			this.sspjPlaceHolder = new GameObject();
			sspjPlaceHolder.name = "SSPJ_PlaceHolder";
			sspjPlaceHolder.transform.parent = view3dObject.transform;
			sspjPlaceHolder.transform.localScale = Vector3.one;
			// The placeholder sits at the camera's initial x and at y -1 under the view;
			// moveForwardCR later sets only its z.
			Vector3 placeHolderPos = new Vector3(initialCameraPos.x, -1f, 0);
			sspjPlaceHolder.transform.localPosition = placeHolderPos;
			sspjPlaceHolder.SetActive(false);

			// Everything under stageParent, the camera included, goes onto BattleStage; the
			// camera's mask takes that layer plus StageEnemy but not VanishingEnemy.
			changeLayersRecursively(stageParent.transform, BATTLE_STAGE_LAYER_NAME);
			stageCamera.cullingMask = 1 << LayerMask.NameToLayer(BATTLE_STAGE_LAYER_NAME) | 1 << LayerMask.NameToLayer(STAGE_ENEMY_LAYER_NAME);

			// Vanishing用レイヤーのオブジェクトを用意しておく。今後、エネミーが画面外に吹っ飛んだ時に使う。
			this.view3dObjectForVanishing = Instantiate(view3dObject) as GameObject;
			view3dObjectForVanishing.name = "View3D for Vanishing";
			// The clone is a sibling of the view at the same origin, so anything moved into it
			// still lines up with the stage.
			view3dObjectForVanishing.transform.parent = view3dObject.transform.parent;
			view3dObjectForVanishing.transform.localScale = Vector3.one;
			view3dObjectForVanishing.transform.localPosition = Vector3.zero;
			changeLayerForVanishingEnemy(view3dObjectForVanishing.transform);
		}

		/// <summary>
		/// Vanishing用のCameraを追加する。なければ追加して返す。
		/// Vanishing用のCameraが存在しているかどうかは、
		/// Vanishing用のエネミーが画面に現れていない限り、スクリーンに出力されないので、
		/// このメソッドを通じて初めて作成するようにしている。
		/// </summary>
		public Camera addCameraForVanishingIfNone() {
			// Creates the camera only once; later calls return the existing one.
			if (vanishingCameraObject != null) return vanishingCamera;

			// Cloning the stage camera copies its current projection, viewport and components. As
			// a child at zero offset and zero rotation, it follows every move and shake of the
			// stage camera.
			this.vanishingCameraObject = Instantiate(stageCamera.gameObject) as GameObject;
			vanishingCameraObject.name = "CameraForVanishingTexture";
			vanishingCameraObject.transform.parent = stageCamera.gameObject.transform;
			vanishingCameraObject.transform.localScale = Vector3.one;
			vanishingCameraObject.transform.localPosition = Vector3.zero;
			vanishingCameraObject.transform.localEulerAngles = Vector3.zero;
			this.vanishingCamera = vanishingCameraObject.GetComponent<Camera>();

			// Draws only VanishingEnemy over a transparent clear colour (alpha 0), so the render
			// texture holds just those objects.
			vanishingCamera.cullingMask = 1 << LayerMask.NameToLayer(VANISHING_ENEMY);
			vanishingCamera.clearFlags = CameraClearFlags.SolidColor;
			vanishingCamera.backgroundColor = new Color(0, 1, 0, 0);
			var vanishingCameraScript = vanishingCameraObject.GetComponent<BattleStageCamera>();
			vanishingCameraScript.enabled = false; // ごちゃごちゃ書いてるので、Cameraにくっついてきたスクリプトは抑制しておく。

			vanishingCamera.targetTexture = enemyRenderTexture;

			vanishingCameraObject.SetActive(false); // ここでオフにしておかないとなぜか振動する

			// Returned inactive, so it renders nothing until its object is activated.
			return vanishingCamera;
		}

		/// <summary>
		/// SSPJ をレイヤーごと、Vanishing 用に付け替える。
		/// </summary>
		/// <returns>The sspj to vanishing layer.</returns>
		/// <param name="orgSspj">Org sspj.</param>
		public GameObject moveSspjToVanishingLayer(GameObject orgSspj) {
			// Re-parenting keeps world position, so the object stays in place on screen while
			// moving to the layer only the vanishing camera draws. Requires init to have created
			// the clone.
			orgSspj.transform.parent = view3dObjectForVanishing.transform;
			changeLayerForVanishingEnemy(orgSspj.transform);
			return orgSspj;
		}

		/// <summary>
		/// Demo helper that instantiates testSspjPrefab under the placeholder at its origin, scaled
		/// 0.0005 in x and y.
		/// </summary>
		private void placeTestSspj() {
			GameObject obj = Instantiate(testSspjPrefab) as GameObject;
			obj.transform.parent = sspjPlaceHolder.transform;
			obj.transform.localScale = new Vector3(0.0005f, 0.0005f, 1f);
			obj.transform.localPosition = Vector3.zero;
		}

		private void Start() {
		}

		/// <summary>
		/// カメラを移動させる。
		/// </summary>
		/// <param name="forwardLength"></param>
		/// <param name="duration"></param>
		/// <returns>The forward CR.</returns>
		public IEnumerator moveForwardCR(float forwardLength, float duration, bool isSspjEnabled) {
			// Reset to 1 on every call, even one rejected below; writing this public field while
			// the loop runs scales how fast time advances.
			this.forwardSpeedMultiplier = 1;

			if (isMoving) {
				Debug.LogWarning("既に前進中です");
				yield break;
			}
			this.isMoving = true;

			// This local shadows the field startZ that moveTest uses.
			float startZ = transform.localPosition.z; // カメラ前進。
			float startY = transform.localPosition.y;
			float currentTime = 0;
			Vector3 startCameraPos = transform.localPosition;
			float targetY;

			// With the placeholder enabled, it is moved entountDeltaZ past the end point and the
			// camera descends to encountPosY; otherwise the placeholder is hidden and the camera
			// returns to its initial height. Example: start z 2 and forwardLength 10 put the
			// placeholder at z 12.43.
			if (isSspjEnabled) {
				Vector3 sspjPos = sspjPlaceHolder.transform.localPosition;
				sspjPos.z = startZ + entountDeltaZ + forwardLength;
				sspjPlaceHolder.transform.localPosition = sspjPos;
				sspjPlaceHolder.SetActive(true);
				targetY = encountPosY;
			} else {
				sspjPlaceHolder.SetActive(false);
				targetY = initialCameraPos.y;
			}

			float lengthY = targetY - startCameraPos.y;
			float prevTime = 0;
			bool isFinished = false;
			// Time accumulates from frame deltas times the multiplier, so a multiplier of 2
			// finishes a 1 s move in about 0.5 s; the last step clamps t to 1 so the end pose is
			// exact.
			while (!isFinished) {
				float deltaTime = Time.deltaTime * forwardSpeedMultiplier;
				currentTime = prevTime + deltaTime;
				prevTime = currentTime;
				float t = currentTime / duration;
				if (currentTime >= duration) {
					t = 1;
					isFinished = true;
				}
				// SmoothStep eases in and out: at t 0.5 the camera has covered half the way,
				// deltaZ 5 of 10.
				float deltaZ = Mathf.SmoothStep(0, forwardLength, t); // カメラ前進。
				float deltaY = Mathf.SmoothStep(0, lengthY, t);
				Vector3 currentCameraPos = startCameraPos;
				currentCameraPos.z = startCameraPos.z + deltaZ;
				currentCameraPos.y = startCameraPos.y + deltaY;
				// Once past initialCameraPos.z + loopLength, both the current and start z move
				// back by loopLength, so later frames stay continuous; the placeholder moves with
				// them and keeps its place relative to the camera. Example with initial z 0 and
				// loopLength 20: z 21 becomes 1.
				if (initialCameraPos.z + loopLength < currentCameraPos.z) { // カメラ前進。 次の周回に移り始めた時の処理(つっこんでるカメラを巻き戻す)。
					currentCameraPos.z -= loopLength;
					startCameraPos.z -= loopLength;
					Vector3 sspjPos = sspjPlaceHolder.transform.localPosition;
					sspjPos.z -= loopLength;
					sspjPlaceHolder.transform.localPosition = sspjPos;
				}
				transform.localPosition = currentCameraPos;
				// The final frame sets the exact end pose without yielding, so isMoving clears in
				// that same frame.
				if (!isFinished) yield return null;
			}

			this.isMoving = false;
		}

		/// <summary>
		/// カメラの位置をバトル中の位置に移動させる。
		/// </summary>
		/// <param name="duration">Duration.</param>
		/// <returns>The to battle position C.</returns>
		/// <param name="isReverse">If set to <c>true</c> is reverse.</param>
		public IEnumerator moveToBattlePosCR(float duration, bool isReverse) {
			if (isMoving) {
				Debug.LogWarning("既に移動中です");
				yield break;
			}

			this.isMoving = true;

			// Reverse rebuilds the pre-battle pose from the current one: y back to the initial
			// height and z undoing battleCameraDeltaZ. Because t then runs from 1 to 0, the first
			// frame is the battle pose at the current z and the last is that rebuilt pose.
			if (isReverse) {
				this.encountCameraPos = transform.localPosition;
				encountCameraPos.y = initialCameraPos.y;
				encountCameraPos.z -= battleCameraDeltaZ;
			} else {
				// Before the forward move, the camera's children are moved to its parent so they
				// stay in place instead of following the camera; they are put back after a reverse
				// move.
				changeParentForCameraChildren();
				this.encountCameraPos = transform.localPosition;
				this.encountCameraAngles = transform.localEulerAngles;
			}

			// Elapsed time comes from Time.time rather than summed deltas, so
			// forwardSpeedMultiplier has no effect here; with duration 0.5, t is 0.5 after 0.25 s.
			float startTime = Time.time;
			float currentTime = 0;
			Vector3 startCameraPos = encountCameraPos;
			float startY = startCameraPos.y;
			float startZ = startCameraPos.z;
			// Field of view and viewport y start from the fixed defaults 60 and 0, not from the
			// camera's current values.
			float startFov = defaultCameraFOV;
			Vector3 startCameraAngles = encountCameraAngles;
			float startAngleX = startCameraAngles.x;
			float startRectY = defaultCameraViewRectY;

			float lengthY = battleCameraY - startY;
			float lengthZ = battleCameraDeltaZ;
			float lengthFov = battleCameraFOV - startFov;
			float lengthAngleX = battleCameraAngleX - startAngleX;
			float lengthRectY = battleCameraViewRectY - defaultCameraViewRectY;

			bool isFinished = false;

			while (!isFinished) {
				currentTime = Time.time - startTime;
				float t = currentTime / duration;
				if (currentTime >= duration) {
					t = 1;
					isFinished = true;
				}
				// Reversing t replays the same curves backwards, from the battle pose to the start
				// pose.
				if (isReverse)
					t = 1 - t;

				float deltaY = Mathf.SmoothStep(0, lengthY, t);
				float deltaZ = Mathf.SmoothStep(0, lengthZ, t);
				float deltaFov = Mathf.SmoothStep(0, lengthFov, t);
				float deltaAngleX = Mathf.SmoothStep(0, lengthAngleX, t);
				float deltaRectY = Mathf.SmoothStep(0, lengthRectY, t);

				Vector3 currentCameraPos = startCameraPos;
				currentCameraPos.y = startY + deltaY;
				currentCameraPos.z = startZ + deltaZ;
				transform.localPosition = currentCameraPos;

				stageCamera.fieldOfView = startFov + deltaFov;

				Vector3 currentAngles = startCameraAngles;
				currentAngles.x = startAngleX + deltaAngleX;
				transform.localEulerAngles = currentAngles;

				// Rect is a value type, so it is copied, edited and assigned back; the viewport's
				// bottom edge rises from 0 to 0.39 over the move.
				Rect currentCameraRect = stageCamera.rect;
				currentCameraRect.y = startRectY + deltaRectY;
				stageCamera.rect = currentCameraRect;

				if (!isFinished) yield return null;
			}
				
			// After a forward move, the vanishing camera is created on first use, so it is cloned
			// with the battle field of view and viewport.
			if (isReverse) {
				restoreParentForCameraChildren();
			} else {
				addCameraForVanishingIfNone();
			}

			this.isMoving = false;
		}

		/// <summary>
		/// Children are collected first and re-parented in a second loop, because changing parents
		/// while enumerating the transform would alter what is being enumerated. The vanishing
		/// camera is kept so it goes on following the stage camera.
		/// </summary>
		private void changeParentForCameraChildren() {
			cameraChildrenList.Clear();
			foreach (Transform child in transform) {
				// Vanishingに使用するVanishingCameraは親からとらない。
				if (child.gameObject == vanishingCameraObject) continue;

				cameraChildrenList.Add(child);
			}
			foreach (Transform child in cameraChildrenList) {
				child.parent = transform.parent;
			}
		}

		/// <summary>
		/// stageCamera.transform is this same transform, so the saved children return under the
		/// camera.
		/// </summary>
		private void restoreParentForCameraChildren() {
			foreach (Transform child in cameraChildrenList) {
				child.parent = stageCamera.transform;
			}
		}

		/// <summary>
		/// Timed alternative to moveForwardCR that runs moveTest each frame for duration seconds at
		/// the given speed, sharing the isMoving guard.
		/// </summary>
		public IEnumerator moveForwardTestCR(float speed, float duration) {
			if (isMoving) {
				Debug.LogWarning("既に前進中です");
				yield break;
			}
			isMoving = true;

			this.currentSpeed = speed;
			float endTime = Time.time + duration;
			while (Time.time < endTime) {
				moveTest();
				yield return null;
			}

			isMoving = false;
		}

		/// <summary>
		/// While isAutoForward is set, moveTest runs every frame; init clears the flag.
		/// </summary>
		private void Update() {
			if (isAutoForward) {
				moveTest();
				return;
			}
		}

		/// <summary>
		/// Advances currentLength by speed times frame time, wraps it into [0, loopLength) and
		/// places the camera that far from startZ along directionZ. Example: startZ 0, loopLength
		/// 20 and length 19.5 plus 1 gives z 0.5. loopLength must be above 0, since float modulo by
		/// 0 gives NaN.
		/// </summary>
		private void moveTest() {
			currentLength += currentSpeed * Time.deltaTime;
			currentLength %= loopLength;
			cameraPos.z = startZ + currentLength * directionZ;
			transform.localPosition = cameraPos;
		}

		/// <summary>
		/// Public wrappers that move a whole hierarchy onto one of the three layers.
		/// </summary>
		public void changeLayerForStage(Transform trans) {
			changeLayersRecursively(trans, BATTLE_STAGE_LAYER_NAME);
		}

		public void changeLayerForStageEnemy(Transform trans) {
			changeLayersRecursively(trans, STAGE_ENEMY_LAYER_NAME);
		}

		public void changeLayerForVanishingEnemy(Transform trans) {
			changeLayersRecursively(trans, VANISHING_ENEMY);
		}

		/// <summary>
		/// Sets trans and then every descendant, depth first, to the named layer.
		/// </summary>
		private void changeLayersRecursively(Transform trans, string name) {
			trans.gameObject.layer = LayerMask.NameToLayer(name);
			changeChildLayersRecursively(trans, name);
		}

		private void changeChildLayersRecursively(Transform trans, string name) {
			foreach (Transform child in trans) {
				child.gameObject.layer = LayerMask.NameToLayer(name);
				changeLayersRecursively(child, name);
			}
		}

		#region 画面シェイク
		/// <summary>
		/// startShake stores these before checking for a running shake, so a call that only warns
		/// still changes the radii the running shake uses.
		/// </summary>
		private float shakeRadiusMin;
		private float shakeRadiusMax;
		/// <summary>
		/// Captured only when a shake starts; each shake frame positions the camera from it, and
		/// stopShake restores it.
		/// </summary>
		private Vector3 localPosBeforeShake;

		public void startShake (float minRadius, float maxRadius) {
			shakeRadiusMin = minRadius;
			shakeRadiusMax = maxRadius;
			if (shakeCoroutine == null) {
				localPosBeforeShake = transform.localPosition;
				shakeCoroutine = StartCoroutine(shakeCR());
			} else {
				Debug.LogWarning("前回の画ブレが終了していません");
			}
		}

		/// <summary>
		/// Stops the coroutine and puts the camera back on the saved point; with no shake running
		/// it only logs.
		/// </summary>
		public void stopShake() {
			if (shakeCoroutine == null) {
				Debug.LogWarning("画ブレは行われていません");
			} else {
				StopCoroutine(shakeCoroutine);
				shakeCoroutine = null;
				transform.localPosition = localPosBeforeShake;
			}
		}

		/// <summary>
		/// Non-null exactly while a shake runs; it is the guard for both startShake and stopShake.
		/// </summary>
		private Coroutine shakeCoroutine;

		/// <summary>
		/// Each frame picks a random radius between the two limits and a random angle, then offsets
		/// x and y from the saved point by that polar vector, leaving z unchanged. Example: radius
		/// 0.1 at angle π/2 gives offset (0, 0.1).
		/// </summary>
		private IEnumerator shakeCR() {
			while (true) {
				Vector3 shakePos = Vector3.zero;
				float radius = UnityEngine.Random.Range (shakeRadiusMin, shakeRadiusMax);
				float radian = UnityEngine.Random.Range (0, 2 * Mathf.PI);
				shakePos.x = Mathf.Cos (radian) * radius;
				shakePos.y = Mathf.Sin (radian) * radius;
				transform.localPosition = localPosBeforeShake + shakePos;
				yield return null;
			}
		}
		#endregion // 画面シェイク
	}
}
