/*
 * Each frame, shows the scrollbar's target graphic only while scrollbar size is below 1.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Scrollbar))]
public class AutoHideScrollbar : MonoBehaviour
{
    Scrollbar scrollbar;

    void Start()
    {
        scrollbar = GetComponent<Scrollbar>();
    }

    void Update()
    {
        scrollbar.targetGraphic.gameObject.SetActive(scrollbar.size < 1);
    }
}
