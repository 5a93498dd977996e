/*
 * UIGraphicStyle subclass adding a serialized ray GameObject and an AudioSource field.
 */
using SYDENOR.UIStyle;
using UnityEngine;

public class SFControllerHandler : UIGraphicStyle
{
    [SerializeField]
    GameObject _rayGO;

    AudioSource _audioSource;
}
