/*
 * Lets a .NET client add a command that calls its function with given data, and returns the new
 * entry.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MelteRia
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDotnetAddInUtilities
    {
        ListViewItem AddCommandRunFunction(Action<object> function, string caption, object data, string image);
    }
}
