/*
 * Draws an on-screen panel of labelled buttons, each of which clones the object referenced by one
 * of the public Transform fields, so effects can be triggered one at a time on demand. The
 * references come from the serialized fields, and OnGUI reads them on every GUI pass. When a
 * button reports a click, OnGUI instantiates the matching field at this object's current position
 * and rotation. Start and Update do nothing, so no call order is needed. The fields are only read
 * here and never reassigned, so the panel holds no other state.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class effect_test1 : MonoBehaviour
{
    /// <summary>
    /// Serialized Transform references, set in the Inspector because this class never assigns them.
    /// Most are spawned by exactly one button in OnGUI. Leaving a field unassigned makes
    /// Instantiate raise an error when its button is clicked, not when the scene loads.
    /// </summary>
    public Transform ef_player_attack;
    public Transform ef_enemy_attack;
    public Transform ef_player_skill;
    public Transform ef_deathbrow;
    public Transform ef_cutin;
    public Transform ef_ef_urawaza;
    public Transform ef_warning;
    public Transform ef_enemy_sin_01;
    public Transform ef_enemy_sin_02;
    public Transform ef_enemy_gi_01;
    public Transform ef_enemy_gi_02;
    public Transform ef_enemy_tai_01;
    public Transform ef_enemy_tai_02;
    public Transform ef_player_sin_01;
    public Transform ef_player_sin_02;
    public Transform ef_player_gi_01;
    public Transform ef_player_gi_02;
    public Transform ef_player_tai_01;
    public Transform ef_player_tai_02;
    /// <summary>
    /// The txt_ fields go through the same Instantiate call as the ef_ fields, so the script
    /// handles both kinds the same way.
    /// </summary>
    public Transform txt_miss;
    public Transform ef_heal_s;
    public Transform ef_heal_l;
    public Transform ef_status_up;
    public Transform ef_status_down;
    public Transform ef_correct;
    public Transform ef_incorrect;
    public Transform txt_oute;
    public Transform txt_oshii;
    public Transform ef_escape;
    public Transform ef_shield;
    public Transform ef_retry;
    public Transform ef_slash_s;
    public Transform ef_slash_l;
    public Transform ef_water_s;
    public Transform ef_water_l;
    public Transform ef_explosion_s;
    public Transform ef_explosion_l;
    public Transform ef_thunder_s;
    public Transform ef_thunder_l;
    public Transform ef_fire_s;
    public Transform ef_fire_l;
    public Transform ef_tornado_s;
    public Transform ef_tornado_l;
    public Transform ef_light_s;
    public Transform ef_light_l;
    public Transform ef_dark_s;
    public Transform ef_dark_l;
    public Transform ef_ef_rock_s;
    public Transform ef_ef_rock_l;
    public Transform ef_hit_01;
    public Transform ef_hit_02;

	// Use this for initialization
	public new virtual void Start()
	{
	}

	// Update is called once per frame
	public new virtual void Update()
	{
    }

	/// <summary>
	/// Unity calls OnGUI one or more times per frame, once for each GUI event such as layout,
	/// repaint or mouse input. GUI.Button both draws its button and returns true only during the
	/// event in which that button is clicked. So each click spawns exactly one clone, even though
	/// the whole block runs many times per frame. Clones are not parented, stored or destroyed
	/// here, and the Transform returned by Instantiate is discarded. How long a clone lives depends
	/// entirely on the cloned object itself.
	/// </summary>
	public new virtual void OnGUI()
	{
		// Buttons are fixed 150x40-pixel rectangles in screen space with the origin at the top
		// left. The first column sits at x=0, and y steps by 40 per row. For example, the sixth
		// button in this column has row index 5, giving y = 5*40 = 200. The sizes are absolute
		// pixels, so on a short screen the lower rows fall off-screen.
		if (GUI.Button(new Rect(0, 0, 150, 40), "味方攻撃開始")) UnityEngine.Object.Instantiate(this.ef_player_attack, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 40, 150, 40), "敵攻撃開始")) UnityEngine.Object.Instantiate(this.ef_enemy_attack, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 80, 150, 40), "特技発動")) UnityEngine.Object.Instantiate(this.ef_player_skill, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 120, 150, 40), "必殺技発動")) UnityEngine.Object.Instantiate(this.ef_deathbrow, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 160, 150, 40), "カットイン")) UnityEngine.Object.Instantiate(this.ef_cutin, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 200, 150, 40), "ウラ技発動")) UnityEngine.Object.Instantiate(this.ef_ef_urawaza, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 240, 150, 40), "ボス出現")) UnityEngine.Object.Instantiate(this.ef_warning, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 280, 150, 40), "敵心攻撃（小）")) UnityEngine.Object.Instantiate(this.ef_enemy_sin_01, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 320, 150, 40), "敵心攻撃（大）")) UnityEngine.Object.Instantiate(this.ef_enemy_sin_02, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 360, 150, 40), "敵技攻撃（小）")) UnityEngine.Object.Instantiate(this.ef_enemy_gi_01, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 400, 150, 40), "敵技攻撃（大）")) UnityEngine.Object.Instantiate(this.ef_enemy_gi_02, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 440, 150, 40), "敵体攻撃（小）")) UnityEngine.Object.Instantiate(this.ef_enemy_tai_01, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 480, 150, 40), "敵体攻撃（大）")) UnityEngine.Object.Instantiate(this.ef_enemy_tai_02, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 520, 150, 40), "味方心攻撃（小）")) UnityEngine.Object.Instantiate(this.ef_player_sin_01, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 560, 150, 40), "味方心攻撃（大）")) UnityEngine.Object.Instantiate(this.ef_player_sin_02, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 600, 150, 40), "味方技攻撃（小）")) UnityEngine.Object.Instantiate(this.ef_player_gi_01, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 640, 150, 40), "味方技攻撃（大）")) UnityEngine.Object.Instantiate(this.ef_player_gi_02, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 680, 150, 40), "味方体攻撃（小）")) UnityEngine.Object.Instantiate(this.ef_player_tai_01, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 720, 150, 40), "味方体攻撃（大）")) UnityEngine.Object.Instantiate(this.ef_player_tai_02, base.transform.position, base.transform.rotation);
		// From this row on, the first column continues down to its last button at y=840. That is
		// 22 rows in total (0 through 840 in steps of 40), so the column ends about 880 pixels
		// from the top.
		if (GUI.Button(new Rect(0, 760, 150, 40), "回避")) UnityEngine.Object.Instantiate(this.txt_miss, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 800, 150, 40), "たいりょく回復(小)")) UnityEngine.Object.Instantiate(this.ef_heal_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(0, 840, 150, 40), "たいりょく回復(大)")) UnityEngine.Object.Instantiate(this.ef_heal_l, base.transform.position, base.transform.rotation);
		// The second column is offset 150 pixels to the right, exactly one button width, so the
		// columns touch without overlapping. Each button's x and y are hard-coded, so inserting a
		// button means shifting the y of every later button in the same column by hand.
		if (GUI.Button(new Rect(150, 0, 150, 40), "ステータスアップ")) UnityEngine.Object.Instantiate(this.ef_status_up, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 40, 150, 40), "ステータスダウン")) UnityEngine.Object.Instantiate(this.ef_status_down, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 80, 150, 40), "閉塞成功")) UnityEngine.Object.Instantiate(this.ef_correct, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 120, 150, 40), "閉塞失敗")) UnityEngine.Object.Instantiate(this.ef_incorrect, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 160, 150, 40), "王手成功")) UnityEngine.Object.Instantiate(this.txt_oute, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 200, 150, 40), "詰めれず")) UnityEngine.Object.Instantiate(this.txt_oshii, base.transform.position, base.transform.rotation);
		// Both the label and the field named here decide what is spawned. The rectangle only
		// decides where the button is drawn, so moving a button is done by editing its Rect alone.
		if (GUI.Button(new Rect(150, 360, 150, 40), "ガード")) UnityEngine.Object.Instantiate(this.ef_shield, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 400, 150, 40), "詰めなおし")) UnityEngine.Object.Instantiate(this.ef_retry, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 440, 150, 40), "斬撃系（小）")) UnityEngine.Object.Instantiate(this.ef_slash_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 480, 150, 40), "斬撃系（大）")) UnityEngine.Object.Instantiate(this.ef_slash_l, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 520, 150, 40), "水系（小）")) UnityEngine.Object.Instantiate(this.ef_water_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 560, 150, 40), "水系（大）")) UnityEngine.Object.Instantiate(this.ef_water_l, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 600, 150, 40), "爆発系（小）")) UnityEngine.Object.Instantiate(this.ef_explosion_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 640, 150, 40), "爆発系（大）")) UnityEngine.Object.Instantiate(this.ef_explosion_l, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 680, 150, 40), "電撃系（小）")) UnityEngine.Object.Instantiate(this.ef_thunder_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 720, 150, 40), "電撃系（大）")) UnityEngine.Object.Instantiate(this.ef_thunder_l, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 760, 150, 40), "火炎系（小）")) UnityEngine.Object.Instantiate(this.ef_fire_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(150, 800, 150, 40), "火炎系（大）")) UnityEngine.Object.Instantiate(this.ef_fire_l, base.transform.position, base.transform.rotation);
		// This is the last row of the second column at y=840. The next button wraps to the top of
		// a third column.
		if (GUI.Button(new Rect(150, 840, 150, 40), "風系（小）")) UnityEngine.Object.Instantiate(this.ef_tornado_s, base.transform.position, base.transform.rotation);
		// The third column starts at x=300, that is two button widths from the left, and runs from
		// y=0 down to y=320.
		if (GUI.Button(new Rect(300, 0, 150, 40), "風系（大）")) UnityEngine.Object.Instantiate(this.ef_tornado_l, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(300, 40, 150, 40), "光系（小）")) UnityEngine.Object.Instantiate(this.ef_light_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(300, 80, 150, 40), "光系（大）")) UnityEngine.Object.Instantiate(this.ef_light_l, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(300, 120, 150, 40), "闇系（小）")) UnityEngine.Object.Instantiate(this.ef_dark_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(300, 160, 150, 40), "闇系（大）")) UnityEngine.Object.Instantiate(this.ef_dark_l, base.transform.position, base.transform.rotation);
		// Like the others, this button spawns at base.transform rather than at a target. Moving or
		// rotating the host object changes where later clones appear, while clones already spawned
		// stay where they are.
		if (GUI.Button(new Rect(300, 200, 150, 40), "地震系（小）")) UnityEngine.Object.Instantiate(this.ef_ef_rock_s, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(300, 240, 150, 40), "地震系（大）")) UnityEngine.Object.Instantiate(this.ef_ef_rock_l, base.transform.position, base.transform.rotation);
		if (GUI.Button(new Rect(300, 280, 150, 40), "味方ヒット")) UnityEngine.Object.Instantiate(this.ef_hit_01, base.transform.position, base.transform.rotation);
		// This is the final button, and no button is drawn below y=320 in this column. Every
		// button in the method uses the same position and rotation, so clones from repeated clicks
		// stack at one point.
		if (GUI.Button(new Rect(300, 320, 150, 40), "敵ヒット")) UnityEngine.Object.Instantiate(this.ef_hit_02, base.transform.position, base.transform.rotation);
	}

	/// <summary>
	/// Has an empty body, so calling it has no effect.
	/// </summary>
	public new virtual void Main()
	{
	}

}
