using System.Runtime.InteropServices;

namespace MelteRia
{
    /// <summary>
    /// What a client add-in hands the handler, so the handler can tell it of template changes and keep it
    /// in use.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAddinDotCallback
    {
        void KeepAlive();
        void DocumentTemplate();
    }
}
