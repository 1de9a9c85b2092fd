/*
 * Battle helpers that convert between grid cells and draw positions on a board, build piece sprite
 * names and roll a percentage chance, plus an instance method that moves a transform hierarchy
 * onto a named layer.
 */
using System;
using UnityEngine;
using Garberex.Data.Battle;
using Garberex.Const;
using Object = UnityEngine.Object;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle
{
	public class BattleUtil
	{
		/// <summary>
		/// Sets trans and then every descendant, depth first, to the named layer.
		/// </summary>
		public void changeLayersRecursively(Transform trans, string name) {
			trans.gameObject.layer = LayerMask.NameToLayer(name);
			changeChildLayersRecursively(trans, name);
		}

		private void changeChildLayersRecursively(Transform trans, string name) {
			foreach (Transform child in trans) {
				child.gameObject.layer = LayerMask.NameToLayer(name);
				changeLayersRecursively(child, name);
			}
		}

		/// <summary>
		/// あなた専用画面の駒を置く位置を計算する。
		/// </summary>
		/// <returns>The komas draw position.</returns>
		/// <param name="gridPosition">Grid position.</param>
		public static Vector2 CalcKomaDrawPosition(GridPosition gridPosition) {
			// Each grid step moves 185.5 in x and 184 in y from (-742, -736) at cell (0, 0); cell
			// (4, 4) gives (0, 0).
			return new Vector2(gridPosition.x * 185.5f + -742f, gridPosition.y * 184f + -736f);
		}

		/// <summary>
		/// あなた専用画面の駒を置く位置を計算する。
		/// </summary>
		/// <returns>The komas draw position.</returns>
		/// <param name="gridPosition">Grid position.</param>
		/// <param name="isMochigoma">If set to <c>true</c> is mochigoma.</param>
		public static Vector2 CalcKomaDrawPosition(GridPosition gridPosition, bool isMochigoma) {
			// Pieces flagged as mochigoma are drawn 32 units further down and left than the plain
			// position.
			Vector2 komaDrawPosition = CalcKomaDrawPosition(gridPosition);
			if (isMochigoma) {
				komaDrawPosition.x -= 32;
				komaDrawPosition.y -= 32;
			}
			return komaDrawPosition;
		}

		public static Vector2 CalcKomaDrawPosition(int gridX, int gridY) {
			return CalcKomaDrawPosition(new GridPosition(gridX, gridY));
		}

		/// <summary>
		/// ドラッグ先の位置から置き場所を計算する。
		/// </summary>
		/// <param name="drawX"></param>
		/// <param name="drawY"></param>
		/// <returns></returns>
		public static GridPosition CalcGridPosition(float drawX, float drawY) {
			// add half distance between koma.
			drawX += 185.5f / 2f;
			drawY += 184f / 2f;

			// Inverse of CalcKomaDrawPosition with rounding: the half step added above makes the
			// floor land on the nearest cell. Example: x 92 maps to cell 4 and x 93 maps to cell
			// 5.
			GridPosition gridPos = new GridPosition(
				Mathf.FloorToInt((((drawX - (-742f)) / 185.5f))),
				Mathf.FloorToInt((((drawY - (-736f)) / 184f))));
			return gridPos;
		}

		public static GridPosition CalcGridPosition(Vector3 drawPosition) {
			return CalcGridPosition(drawPosition.x, drawPosition.y);
		}

		/// <summary>
		/// Logs and returns an empty string when komaType has no image name; otherwise it joins the
		/// sente or gote prefix to the type's name.
		/// </summary>
		public static string MakeKomaImageName(KomaType komaType, bool isSente) {
			string komaTypeSpriteName;
			if (!ConstKoma.KomaImageNameDic.TryGetValue(komaType, out komaTypeSpriteName)) {
				Debug.LogError("KomaType から画像名を取得できません: " + komaType);
				return string.Empty;
			}
			string komaNameSpriteName = isSente ? ConstKoma.KomaImageNameSentePrefix : ConstKoma.KomaImageNameGotePrefix;
			string komaImageName = komaNameSpriteName + komaTypeSpriteName;
			return komaImageName;
		}

		/// <summary>
		/// xx％の確率で返す。
		/// </summary>
		/// <returns><c>true</c>, if got chance was checked, <c>false</c> otherwise.</returns>
		/// <param name="percentage">Percentage.</param>
		public static bool CheckIfGotChance(float percentage) {
			// A percentage of 0 always fails; otherwise a roll in [0, 100] succeeds when at or
			// below the percentage, so 100 or more always succeeds and any negative value fails.
			if (percentage == 0) return false;
			if (UnityEngine.Random.Range(0f, 100f) <= percentage) return true;
			return false;
		}
	}
}
