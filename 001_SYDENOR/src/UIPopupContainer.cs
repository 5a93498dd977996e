/*
 * Singleton component marking the transform that popups are parented under.
 */
using UnityEngine;

namespace SYDENOR
{
    public class UIPopupContainer : Singleton<UIPopupContainer>
    {
    }
}
