/*
 * Supplies an enumerable sequence of localization key strings from the implementer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR
{
    public interface ILocalizationKeyContainer
    {
        IEnumerable<string> GetKeys();
    }
}
