/*
 * Hands out reusable components cloned from one template and tracks each instance as either idle
 * or handed out. createObject takes the most recently released idle instance or instantiates a new
 * clone. release moves a handed-out instance back to idle and deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;
using Garberex.Utility.NotEditor;
using Debug = Garberex.Utility.NotEditor.Debug;

namespace Garberex.Battle
{
public class GameObjectPool<T> where T : MonoBehaviour
{
  private GameObject templateObject;
  private List<T> objectPool;
  private List<T> retainedObjectPool;

  public GameObjectPool(GameObject go, int poolCapacity)
  {
    this.templateObject = go;
    // The capacity only presizes the lists, and the pool keeps instantiating clones past it.
    this.objectPool = new List<T>(poolCapacity);
    this.retainedObjectPool = new List<T>(poolCapacity);
  }

  public int retainedCount
  {
    get { return this.retainedObjectPool.Count; }
  }

  public T createObject(bool isActive = true)
  {
    T newObj;

    if (this.objectPool.Count > 0)
    {
      newObj = this.objectPool[this.objectPool.Count-1];
      this.objectPool.RemoveAt(this.objectPool.Count-1);
    }
    else
    {
      GameObject createdGo = GameObject.Instantiate(this.templateObject) as GameObject;
      newObj = createdGo.GetComponent<T>();
    }

    newObj.gameObject.SetActive(isActive);
    this.retainedObjectPool.Add(newObj);

    return newObj;
  }

  public void release(T releaseObject)
  {
    // An object that this pool did not hand out, or one released twice, only triggers a warning
    // and is left as it is.
    if (this.retainedObjectPool.Remove(releaseObject))
    {
      this.objectPool.Add(releaseObject);
      releaseObject.gameObject.SetActive(false);
    }
    else
    {
      Debug.LogWarning("Retain済みでは無いGameObjectをリリースしようとしました");
    }
  }

  public void releaseAll()
  {
    // Each release removes index 0 from the retained list, so the loop ends once every object is
    // idle.
    while (this.retainedObjectPool.Count > 0)
    {
      var one = this.retainedObjectPool[0];
      this.release(one);
    }
  }
}
}
