/*
 * Carries a message for binding failures, such as ObservableBehaviour.Target not finding its
 * component.
 */
using System;

namespace SYDENOR
{
    public class BindException : Exception
    {
        public BindException(string message) : base(message) { }
    }
}
