/*
 * Saves the inspector-editable testSaveData to the file testSaveData.dat through PersistentData,
 * and on load replaces the whole field with whatever PersistentData.Load returns.
 */
using UnityEngine;
using System;
using Garberex.Utility;
using Garberex.Connection;

public class SaveLoadTestScene : MonoBehaviour {

	[System.Serializable]
	public class TestSaveData
	{
		public string id ;
		public int point;
	}

	public TestSaveData testSaveData = new TestSaveData();

	public void saveClickHandler()
	{
		PersistentData.Save<TestSaveData>(testSaveData, "testSaveData.dat");
	}

	public void loadClickHandler()
	{
		testSaveData = PersistentData.Load<TestSaveData>("testSaveData.dat");
	}
}
