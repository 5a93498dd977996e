/*
 * Expression functions that let scripts load, unload and query media elements, and read keyboard,
 * mouse-axis and pointer state through Unity's legacy Input API. Loading goes through the
 * persistent MediaManager singleton, whereas unloading and the loaded check act on the
 * MediaElement itself.
 */
using SYDENOR.ExpressionParsing;
using SYDENOR.VTS.Medias;

namespace SYDENOR.VTS.ExpressionParsing
{
    public class LoadMediaFunction : Function
    {
        public LoadMediaFunction() : base("load")
        {
            AddVoidOverload<MediaElement>((media) =>
            {
                PersistentSingleton<MediaManager>.Instance.LoadMedia(media);
            });
        }
    }

    public class UnloadMediaFunction : Function
    {
        public UnloadMediaFunction() : base("unload")
        {
            AddVoidOverload<MediaElement>((media) =>
            {
                media.Unload();
            });
        }
    }

    public class IsMediaLoadedFunction : Function
    {
        public IsMediaLoadedFunction() : base("isLoaded")
        {
            AddOverload<bool, MediaElement>((media) =>
            {
                return media.IsLoaded;
            });
        }
    }

    public class KeyPressedFunction : Function
    {
        public KeyPressedFunction() : base("keyPressed")
        {
            AddOverload<bool, string>((key) =>
            {
                // Unity's GetKey is true for every frame the named key is held, while GetKeyDown
                // and GetKeyUp are true only in the single frame the key changes state.
                return UnityEngine.Input.GetKey(key);
            });
        }
    }

    public class KeyDownFunction : Function
    {
        public KeyDownFunction() : base("keyDown")
        {
            AddOverload<bool, string>((key) =>
            {
                return UnityEngine.Input.GetKeyDown(key);
            });
        }
    }

    public class KeyUpFunction : Function
    {
        public KeyUpFunction() : base("keyUp")
        {
            AddOverload<bool, string>((key) =>
            {
                return UnityEngine.Input.GetKeyUp(key);
            });
        }
    }

    public class GetAxisFunction : Function
    {
        public GetAxisFunction() : base("getAxis")
        {
            AddOverload<float, string>((axis) =>
            {
                // Only the three mouse axes are passed to Unity; any other axis name returns 0
                // rather than reaching Input.GetAxis.
                switch (axis)
                {
                    case "Mouse X":
                    case "Mouse Y":
                    case "Mouse ScrollWheel":
                        {
                            return UnityEngine.Input.GetAxis(axis);
                        }
                    default:
                        {
                            return 0.0f;
                        }
                }

            });
        }
    }

    public class GetMouseXFunction : Function
    {
        public GetMouseXFunction() : base("getMouseX")
        {
            AddOverload<float>(() =>
            {
                // ControlPos is read in a 1280-wide reference space and rescaled to
                // ScreenReferenceSize, e.g. x 640 with a reference width of 1920 returns 960.
                return CanvasCoords.ControlPos.x / 1280f * VTS.Graphs.InteractiveZoneGlobalData.ScreenReferenceSize.x;
            });
        }
    }

    public class GetMouseYFunction : Function
    {
        public GetMouseYFunction() : base("getMouseY")
        {
            AddOverload<float>(() =>
            {
                // Same rescaling on the vertical axis against a 720-high reference, e.g. y 360
                // with a reference height of 1080 returns 540.
                return CanvasCoords.ControlPos.y / 720f * VTS.Graphs.InteractiveZoneGlobalData.ScreenReferenceSize.y;
            });
        }
    }
}
