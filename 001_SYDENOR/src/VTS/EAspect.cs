/*
 * Aspect modes: NoChange is -1, Preserve 0, Enveloppe 1 and Fit 2, so the default is Preserve.
 */
using UnityEngine;

namespace SYDENOR.VTS
{
	public enum EAspect : int
	{
        NoChange = -1,
        Preserve = 0,
        Enveloppe,
		Fit
	}
}
