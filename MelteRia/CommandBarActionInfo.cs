using System;

namespace MelteRia
{
    internal enum CommandBarActionType
    {
        ApplyCharStyle,
        ApplyParaStyle,
        BuiltIn,
        Macro,
        Function
    }

    /// <summary>What an entry of a command bar does; held in the entry's Tag.</summary>
    internal class CommandBarActionInfo
    {
        public CommandBarActionType Action;
        /// <summary>The style, built-in or macro name.</summary>
        public string ActionParam;
        /// <summary>The macro's argument, or null.</summary>
        public string Argument1;
        public Action<object> Function;
        public object FunctionData;
    }
}
