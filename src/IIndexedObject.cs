/*
 * Declares a settable integer index for objects that implement it.
 */
using System;
using UnityEngine;
using Object = System.Object;

public interface IIndexedObject
{
    int Index { get; set; }
}
