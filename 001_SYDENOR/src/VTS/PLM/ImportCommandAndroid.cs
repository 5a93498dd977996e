/*
 * Android variant of the import command: it accepts the ".vtsand" extension and settles
 * external-storage read access before parsing. The constructor leaves Initialized false until the
 * user answers a permission dialog. If they accept, WaitForPermissionReturn runs on the command
 * handler, asks the system for access and waits for focus to return. Parse checks access again and
 * calls ClearCommand for the import key when access is missing.
 */
using System;
using System.Collections;
using SYDENOR;
using SYDENOR.Localization;
using SYDENOR.VTS.Page;
using UnityEngine;
using UnityEngine.Android;
using Object = UnityEngine.Object;

namespace SYDENOR.VTS.PLM
{
    public class ImportCommandAndroid : PlayerImportCommand
    {
        bool _focus = true;

        public ImportCommandAndroid() : base()
        {
            //constructor
            _platformeExtension = ".vtsand";
            Initialized = false;
            // Every branch ends with Initialized true: at once when access already exists or the
            // dialog is declined, and after the coroutine when it is accepted.
            if (!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageRead))
            {
                Action<bool> result = (ok) =>
                {
                    if (ok)
                    {
                        PersistentSingleton<PlayerCommandHandler>.Instance.StartCoroutine(WaitForPermissionReturn());
                    }
                    else
                    {
                        Initialized = true;
                    }
                };
                
                UIDialog.Show("Player_AskReadPermission")
                    .SetWarningIcon()
                    .SetYesCancel(result);
            }
            else
            {
                Initialized = true;
            }
            
        }
        public override bool Parse(Uri uri)
        {
            // From SDK level 33 upward the permission check is skipped and parsing always goes on
            // to the base.
            if(GetSDKLevel() >= 33 || Permission.HasUserAuthorizedPermission(Permission.ExternalStorageRead))
            {
                return base.Parse(uri);
            }
            else
            {
                UIDialog.Show("Player_ErrorImport", new object[] { null, Loc.Get("OK") });
                PersistentSingleton<PlayerCommandHandler>.Instance.ClearCommand<PlayerImportCommand>();
                return false;
            }
        }


        IEnumerator WaitForPermissionReturn()
        {
            Permission.RequestUserPermission(Permission.ExternalStorageRead);
            yield return new WaitForSeconds(1f);
            // PlayerCommandHandler forwards focus changes, so _focus is false while the system
            // dialog is up and this loop waits until it returns. The grant itself is not checked
            // here; Parse checks it later.
            while (!_focus)
            {
                yield return null;
            }
            Initialized = true;

        }

        public override void OnApplicationFocus(bool focus)
        {
            _focus = focus;
        }

        public int GetSDKLevel()
        {
            var clazz = AndroidJNI.FindClass("android/os/Build$VERSION");
            var fieldID = AndroidJNI.GetStaticFieldID(clazz, "SDK_INT", "I");
            var sdkLevel = AndroidJNI.GetStaticIntField(clazz, fieldID);
            return sdkLevel;
        }
    }
}
