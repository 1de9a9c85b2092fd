/*
 * Defines an empty MonoBehaviour component: its constructor, Start, Update and Main have empty
 * bodies.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class plane_2 : MonoBehaviour
{
    public plane_2()
    {
    }

    public new virtual void Start()
    {
    }

    public new virtual void Update()
    {
    }

    public new virtual void Main()
    {
    }

}
