/*
 * Holds a function and the data object to pass to it.
 */
using System;

namespace MelteRia
{
    internal class DotnetActionInfo
    {
        public Action<object> Function;
        public object FunctionData;
    }
}
