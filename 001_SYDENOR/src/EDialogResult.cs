/*
 * Dialog outcomes where OK and Yes share value 0, so they compare equal and cannot be told apart.
 */
using UnityEngine;

namespace SYDENOR
{
    public enum EDialogResult { OK = 0, Yes = 0, No = 1, Cancel = 2 }
}
