/*
 * Gives mouse, touch and a VR cursor one set of queries: positions per index, press and release
 * edges, drags, axis deltas, two-finger pinch zoom and rotation, and inactivity timers. Update
 * stamps the activity times. OnGUI, on repaint events only, computes the pinch deltas and rebuilds
 * the per-finger lists, the saved touch count and the saved center. In touch mode the press and
 * release queries compare the current count with the count from the last repaint.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SYDENOR{
    public class InputManager : PersistentSingleton<InputManager> 
    {
        public enum InputMode { Mouse, Mobile, VRController };
    
        /// <summary>
        /// Selects the source for every query; in VRController mode only GetControlPos reads a
        /// position, and most other queries give zero, false or (-1, -1).
        /// </summary>
        public InputMode Mode = InputMode.Mouse;

        /// <summary>
        /// The drag threshold in pixels, compared squared: a finger drags once it is more than 45
        /// px from its start (2025 squared).
        /// </summary>
        public  const float     MIN_DRAG_DISTANCE   = 45f;

        /// <summary>
        /// The touch count at the last repaint; touch-mode press and release edges compare
        /// Input.touchCount against it.
        /// </summary>
        private int             _previousTouchCount;

        /// <summary>
        /// -1 means no pinch is in progress, so the first frame with two fingers gives zero deltas
        /// instead of a jump.
        /// </summary>
        private double          _previousZoomDistance = -1f;
        private float           _previousZoomAbsAngle = -1f;

        private List<Vector2>   _startPos       = new List<Vector2>();
        private List<Vector2>   _previousPos    = new List<Vector2>();
        /// <summary>
        /// (-1, -1) means no center has been saved yet, and GetCenterDelta returns zero while it
        /// holds.
        /// </summary>
        private Vector2         m_previousCenterPos = new Vector2(-1, -1);
        private List<bool>      _dragging       = new List<bool>();

        // initialized on start to avoid being considered as inactive
        private float           _lastActivityTime   = -1;
        private float           _lastTouchTime      = -1;
        
        public static Vector2		ControlPos
        {
            get { return Instance.GetControlPos(0); }
        }

        //---------------------------------------------------------------------
        //---- Unity functions ------------------------------------------------
        //---------------------------------------------------------------------
        void Start()
        {
            _lastActivityTime   = Time.time;
            _lastTouchTime      = Time.time;
        }

        // Resolve inputs
        void Update() 
        {
            // Any axis movement, key or button press counts as activity, but _lastTouchTime
            // follows presses only, so moving the mouse with no button held updates just the first
            // time.
            if (XAxisPixels != 0f || YAxisPixels != 0f || 
                Input.anyKeyDown || ButtonPressed()){
                _lastActivityTime = Time.time;
            }
            if (Input.anyKeyDown || ButtonPressed())
                _lastTouchTime = Time.time;
        }

        void OnGUI()
        {
            // OnGUI can run several times a frame for layout and input events; doing the work only
            // on Repaint updates the saved state once per frame.
            if (Event.current.type != EventType.Repaint)
                return;

            if (Mode == InputMode.Mobile)
            {
                // Zoom (aka pinch) with 2 fingers
                if (TouchCount == 2 &&
                    GetControlPos(0) != Vector2.zero && GetControlPos(1) != Vector2.zero)
                {
                    Vector2 vec     = GetControlPos(1) - GetControlPos(0);
                    float   distance= Vector2.Distance(GetControlPos(0), GetControlPos(1));
                    // Vector2.Angle is unsigned, so the sign comes from x: a vector pointing
                    // up-right at 45 degrees becomes -45, and up-left stays +45.
                    float   angle   = Vector2.Angle(Vector2.up, vec.normalized) * (vec.x > 0 ? -1 : 1);
                    if (_previousZoomDistance < 0f)
                    {
                        _zoomDistance   = 0f;
                        _zoomAngle      = 0f;
                    }
                    else
                    {
                        // The change since the last repaint; the angle difference is then passed
                        // through Utils.ModCentered with 360.
                        _zoomDistance   = distance - _previousZoomDistance;
                        _zoomAngle      = angle - _previousZoomAbsAngle;
                        _zoomAngle      = Utils.ModCentered(_zoomAngle, 360);
                    }

                    _previousZoomDistance   = distance;
                    _previousZoomAbsAngle   = angle;
                }
                else
                {
                    // Any count other than two ends the pinch, so the next two-finger frame starts
                    // again from zero.
                    _previousZoomDistance   = -1f;
                    _previousZoomAbsAngle   = -1f;
                    _zoomDistance           = 0f;
                    _zoomAngle              = 0f;
                }

                // Unlock pointer if touch event on webMobile
                if (AppInfos.WebMobile)
                {
                    // With WebMobile set, the cursor is unlocked while a finger is down and locked
                    // again once all fingers are lifted.
                    if (TouchCount > 0 && Cursor.lockState == CursorLockMode.Locked)
                    {
                        Cursor.lockState = CursorLockMode.None;
                    }
                    else if (TouchCount == 0 && Cursor.lockState == CursorLockMode.None)
                    {
                        Cursor.lockState = CursorLockMode.Locked;
                    }
                }
            }

            // Update Dragging 
            while (_previousPos.Count < TouchCount)
                _previousPos.Add(Vector2.zero);
            while(_previousPos.Count > TouchCount)
                _previousPos.RemoveAt(_previousPos.Count - 1);

            for (int i = 0; i < TouchCount; i++)
                _previousPos[i] = GetControlPos(i).magnitude > 1 ? GetControlPos(i) : Vector2.zero;

            // A finger's start is recorded at the first repaint where its position is known; the
            // loop stops at the first finger without one, so later fingers wait and indices stay
            // aligned.
            while (_startPos.Count < TouchCount)
            {
                if (_previousPos[_startPos.Count] != Vector2.zero) // avoid 0,0
                { 
                    _startPos.Add(_previousPos[_startPos.Count]); 
                }
                else break;
            }

            while(_startPos.Count > TouchCount)
                _startPos.RemoveAt(_startPos.Count - 1);

            while(_dragging.Count < TouchCount)
                _dragging.Add(false);
            while(_dragging.Count > TouchCount)
                _dragging.RemoveAt(_dragging.Count - 1);

            // Once set, a flag stays true until the list shrinks below its index. For example, a
            // move of (30, 35) from the start squares to 2125, which is over 2025, so it counts as
            // a drag.
            for(int i = 0; i < TouchCount; i++)
                _dragging[i] =  _dragging[i] || GetDeltaFromStartPos(i).sqrMagnitude > MIN_DRAG_DISTANCE * MIN_DRAG_DISTANCE;
            // Saved after the lists, so that GetCenterDelta and the touch-mode edge queries in the
            // next frame compare against this frame.
            m_previousCenterPos = GetCenterPos();
            _previousTouchCount = TouchCount;
        }

        public bool InactivityFrom(float _seconds) {
            return (Time.time - _lastActivityTime) > _seconds;
        }

        public bool TouchInactivityFrom(float _seconds) {
            return (Time.time - _lastTouchTime) > _seconds;
        }

        /// <summary>
        /// Scales the mouse axis by 2 and the first finger's pixel delta by 0.2; other modes, or no
        /// touches, give 0.
        /// </summary>
        public float XAxisPixels 
        {
            get 
            {
                if (Mode == InputMode.Mouse)
                    return Input.GetAxis("Mouse X") * 2f;
                if (Mode == InputMode.Mobile && Input.touchCount > 0)
                    return Input.touches[0].deltaPosition.x * 0.2f;

                return 0;
            }
        }

        public float XAxisScreen01
        {
            get{ return XAxisPixels / Screen.width; }
        }

        public float YAxisPixels
        {
            get 
            {
                if (Mode == InputMode.Mouse)
                    return Input.GetAxis("Mouse Y") * 2f;
                if (Mode == InputMode.Mobile && Input.touchCount > 0)
                    return Input.touches[0].deltaPosition.y * 0.2f;

                return 0;
            }
        }

        public float YAxisScreen01
        {
            get{ return YAxisPixels / Screen.height; }
        }

        /// <summary>
        /// In touch mode the pinch distance change is divided by half the screen width: a 96 px
        /// spread on a 1920 px screen gives 0.1.
        /// </summary>
        public float ZoomAxisPixels
        {
            get{ 

            if (Mode == InputMode.Mouse)
                return Input.GetAxis("Mouse ScrollWheel");
            if (Mode == InputMode.Mobile)
                return (float)_zoomDistance / (Screen.width / 2); // ad hoc

            return 0f;

        }
    }

    private double _zoomDistance;
    public float ZoomAngle
    {
        get
        {

            if (Mode == InputMode.Mouse)
                return 0f;
            // Rotation is reported only while exactly two fingers are down.
            if (Mode == InputMode.Mobile && Input.touchCount == 2)
                return _zoomAngle;

            return 0f;

        }
    }
    private float _zoomAngle;

    /// <summary>
    /// Return center position on Mouse or Touch input
    /// </summary>
    public Vector2 GetCenterPos()
    {
        if (Mode == InputMode.Mouse)
        {
            return Input.mousePosition;
        }
        else if (Mode == InputMode.Mobile && TouchCount > 0)
        {
            // Averages all touch positions: (100, 200) and (300, 400) give (200, 300).
            Vector2 sumPos = Vector2.zero;

            for (int i = 0; i < TouchCount; i++)
            {
                sumPos += GetControlPos(i);
            }
            sumPos /= TouchCount;

            return sumPos;
        }

        return new Vector2(-1, -1);
    }

    public Vector2 GetCenterDelta()
    {
        // Zero before a center is saved, and on frames where a button or finger goes down or up,
        // since the center jumps when the set of points changes.
        if (m_previousCenterPos == new Vector2(-1, -1) || ButtonPressedDown() || ButtonPressedUp())
        {
            return Vector2.zero;
        }
        
        return GetCenterPos() - m_previousCenterPos;
    }

    public bool ButtonPressed()
    {
        if (Mode == InputMode.Mouse)
            return Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2);
        if (Mode == InputMode.Mobile)
            return Input.touchCount > 0;

        return false;
    }

    public bool ButtonPressed(int _b)
    {
        if (Mode == InputMode.Mouse)
            return Input.GetMouseButton(_b);
        // Index _b counts as pressed while at least _b + 1 fingers are down, so index 1 needs two
        // fingers.
        if (Mode == InputMode.Mobile)
            return Input.touchCount >= (_b + 1);

        return false;
    }

    public bool ButtonPressedUp()
    {
        if (Mode == InputMode.Mouse)
            return Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2);
        if (Mode == InputMode.Mobile)
            return Input.touchCount < _previousTouchCount;

        return false;
    }

    public bool ButtonPressedUp(int _b)
    {
        if (Mode == InputMode.Mouse)
            return Input.GetMouseButtonUp(_b);
        // True only on the frame the count falls from _b + 1 to _b, for example from two fingers
        // to one for index 1.
        if (Mode == InputMode.Mobile)
            return Input.touchCount == _b && _previousTouchCount == (_b + 1);

        return false;
    }

    public bool ButtonPressedDown()
    {
        if (Mode == InputMode.Mouse)
            return Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2);
        if (Mode == InputMode.Mobile)
            return Input.touchCount > _previousTouchCount;

        return false;
    }

    public bool ButtonPressedDown(int _b)
    {
        if (Mode == InputMode.Mouse)
            return Input.GetMouseButtonDown(_b);
        if (Mode == InputMode.Mobile)
            return Input.touchCount == (_b + 1) && _previousTouchCount == _b;

        return false;
    }

    public Vector2 GetControlPos(int _b)
    {
        if ( Mode == InputMode.Mouse)
        {
            return Input.mousePosition;
        }
        if (_b < 0)
        {
            return Vector2.zero;
        }
        if (Mode == InputMode.Mobile)
        {
            // A lifted finger has no touch any more, so its last stored position is returned.
            // ButtonPressedUp(_b) means the previous count was _b + 1, which is the size
            // _previousPos had after the last repaint.
            if (ButtonPressedUp(_b))
            {
                return _previousPos[_b];
            }
            if (Input.touchCount > _b)
            {
                return Input.touches[_b].position;
            }
        }

        if (Mode == InputMode.VRController)
        {
            return VRCamera.Instance.CursorPosition;
        }

        return Vector2.zero;
    }

    public Vector2 GetScreenControlPos(int _b)
    {
        var controlPos = GetControlPos(_b);
        // Input positions start at the bottom left and GUI positions at the top left, so y 80 on a
        // 1080 px screen becomes 1000.
        return new Vector2(controlPos.x, Screen.height - controlPos.y);
    }

    public Vector2 GetDeltaFromStartPos()
    {
        return GetDeltaFromStartPos(0);
    }

    public Vector2 GetDeltaFromStartPos(int _b)
    {
        if(_b < _startPos.Count)
            return (GetControlPos(_b) - _startPos[_b]);
        return Vector2.zero;
    }

    public bool IsDragging()
    {
        bool anyDragging = false;
        // On a release frame one extra index is checked, so a finger lifted this frame still
        // reports the drag flag it had at the last repaint.
        for (int i = 0; i < TouchCount + (ButtonPressedUp() ? 1 : 0); i++)
		{
            anyDragging = anyDragging || IsDragging(i);
        }

        return anyDragging;
    }

    public bool IsDragging(int _b)
    {
        return (_b < _dragging.Count && _dragging[_b]);
    }

    public bool WheelUp()
    {
        return Input.GetAxis("Mouse ScrollWheel") > 0;
    }

    public bool WheelDown()
    {
        return Input.GetAxis("Mouse ScrollWheel") < 0;
    }

    private readonly Dictionary<System.Type, Coroutine> _eventSystemCoroutines = new Dictionary<System.Type, Coroutine>();

    /// <summary>
    /// Runs a coroutine that reads the pointer through the event system for a user type (the
    /// camera's navigation). Unless keepPrevious, the one that type ran before is stopped first.
    /// </summary>
    public void StartUsingEventSystemCoroutine(System.Collections.IEnumerator routine, System.Type user, bool keepPrevious)
    {
        if (!keepPrevious)
            StopUsingEventSystemCoroutine(user);
        // With keepPrevious, the earlier coroutine keeps running but the map holds only the new
        // one, so StopUsingEventSystemCoroutine stops just the latest.
        _eventSystemCoroutines[user] = StartCoroutine(routine);
    }

    /// <summary>
    /// Stops the coroutine the user type runs with the event system, if any.
    /// </summary>
    public void StopUsingEventSystemCoroutine(System.Type user)
    {
        if (_eventSystemCoroutines.TryGetValue(user, out Coroutine coroutine))
        {
            if (coroutine != null)
                StopCoroutine(coroutine);
            _eventSystemCoroutines.Remove(user);
        }
    }

    // _b == button: TouchCount = button + 1
    public int TouchCount
    {
        get {

            if (Mode == InputMode.Mouse)
            {
                return ButtonPressed() ? 1 : 0;
            }
            else if (Mode == InputMode.Mobile)
            {
                return Input.touchCount;
            }

            return 0;

        }
    }
    }
}
