using System;
using System.Runtime.InteropServices;

namespace MelteRia
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAddInUtilities
    {
        void RegisterKeepAlive(Action keepAlive);
        bool GetVisibleAny();
        void ToggleCommandBar(string commandBar);
        /// <summary>Shows all bars when none is visible, else hides all.</summary>
        void ToggleAll();
        /// <summary>Puts every pane back to floating, at the size its bar needs.</summary>
        void ClearArrangeInformation();
    }
}
