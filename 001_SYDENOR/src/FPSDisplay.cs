/*
 * Draws a smoothed frame time and frame rate at the top left of the screen; Update averages frame
 * durations and OnGUI formats the average.
 */
using UnityEngine;

namespace SYDENOR{
    public class FPSDisplay : PersistentSingleton<FPSDisplay>
    {
        private float _deltaTime = 0.0f;

        void Update()
        {
            // Each frame moves the average 10% of the way toward the new frame time. For example,
            // an average of 16 ms followed by a 33 ms frame gives 17.7 ms.
            _deltaTime += (Time.deltaTime - _deltaTime) * 0.1f;
        }

        void OnGUI()
        {
            int w = Screen.width, h = Screen.height;

            GUIStyle style = new GUIStyle();

            Rect rect = new Rect(8, 8, w, h * 2 / 100);
            style.alignment = TextAnchor.UpperLeft;
            style.fontSize = h / 40;
            style.normal.textColor = new Color(1.0f, 0.0f, 0.5f, 1.0f);
            float msec = _deltaTime * 1000.0f;
            float fps = 1.0f / _deltaTime;
            string text = string.Format("{0:0.0} ms ({1:0.} fps)", msec, fps);
            GUI.Label(rect, text, style);
        }
    }
}
