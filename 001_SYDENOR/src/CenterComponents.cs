/*
 * Center() centres each listed component: layout groups get middle-centre child alignment,
 * TextMeshPro texts get centred alignment.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CenterComponents : MonoBehaviour
{
    [SerializeField]
    MonoBehaviour[] _components;

    public void Center()
    {
        foreach (var component in _components)
        {
            CenterComponent(component);
        }
    }

    void CenterComponent(MonoBehaviour component)
    {
        // Components of any other type are skipped without error.
        if (component is LayoutGroup layoutGroup)
        {
            layoutGroup.childAlignment = TextAnchor.MiddleCenter;
        }
        else if (component is TMP_Text tmpText)
        {
            tmpText.alignment = TextAlignmentOptions.Center;
        }
    }
}
