/*
 * String-keyed variant of the generic observable dictionary.
 */
using System;
using UnityEngine;
using Object = System.Object;

namespace SYDENOR.VTS 
{
	public class ObservableDictionary<T> : SYDENOR.ObservableDictionary<string, T>
	{
		
	}
}
