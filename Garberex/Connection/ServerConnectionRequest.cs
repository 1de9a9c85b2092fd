/*
 * Holds a path and a response type. When yielded from a coroutine, it keeps that coroutine waiting
 * one null step at a time until isDone is true.
 */
using UnityEngine;
using System.Collections;
using System;

using Garberex.Utility;

namespace Garberex.Connection{
	
	public class ServerConnectionRequest : IEnumerator{
		public string path;
		public Type responseClass;
		
		public bool isSent;
		public bool isDone;	
		
		
		public object Current{
			get{
				return null;
			}
		}
		
		public ServerConnectionRequest(string path, Type responseClass){
			this.path = path;
			this.responseClass = responseClass;
		}
		public void Reset(){}
		
		public bool MoveNext(){
			return isDone == false;
		}
		
		public IEnumerator send(){
			yield return null;
		}
	}
}
