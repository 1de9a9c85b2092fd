/*
 * Keeps screen names as a back-navigation stack that survives scene loads. Re-adding a name cuts
 * history back to it, and reads and pops act only while two or more entries remain.
 */
using System.Collections;
using UnityEngine;
using Garberex.Utility;
using System.Collections.Generic;

public class OutgameHistoryManager : SingletonMonoBehaviourAuto<OutgameHistoryManager>
{
	Stack<string> _screenname;

	public override void Awake ()
	{
		base.Awake ();
		_screenname = new Stack<string> ();
		DontDestroyOnLoad (gameObject);
	}

	public void add (string screenname)
	{

		// Pops until the name is gone, which also drops every screen above its earlier entry. With
		// A, B, C (C on top), adding B pops C and B, then pushes B, leaving A, B.
		if (_screenname.Contains (screenname)) {
			while (_screenname.Contains(screenname)) {
				_screenname.Pop();
			}
		}

		_screenname.Push (screenname);
	}

    /// <summary>
    /// 前に押されているものを１つ取る
    /// </summary>
    /// <returns></returns>
	public string getOne ()
	{
		
		showRest ();

        //押されている数が１以下なら空文字返す
		if (!isEnabled ()) {
			return  string.Empty;
		}

        //現在表示しているものを取り除く
		_screenname.Pop ();

        //1つ取る
		return _screenname.Pop ();
	}

	public void popScreen ()
	{
		if (isEnabled ()) {
			_screenname.Pop ();
		}
	}


	public void clear ()
	{
		_screenname.Clear ();
	}

    /// <summary>
    /// 押されている数が２以上か
    /// </summary>
    /// <returns>true->2以上  false->1以下</returns>
	public bool isEnabled ()
	{
        return 1 < _screenname.Count;
	}

	public void showRest ()
	{
		string str = string.Empty;
		foreach (var item in _screenname) {
			str += "/" + item;
		}
		Debug.Log ("History Manager 残っているもの -> " + str);
	}

	//pushされているものの、保険をとってるので削除はしない
	public string showCurrent ()
	{
		if (!isEnabled ()) {
			return string.Empty;
		}

		return _screenname.Peek ();
	}


}
