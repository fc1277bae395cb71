using Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;

namespace MelteRia
{
    /// <summary>
    /// The add-in's COM add-in object, which other add-ins reach through Application.COMAddIns.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAddinDotHandler
    {
        void RegisterCallback(IAddinDotCallback callback);
        string GetVersion();
        /// <summary>
        /// The context of an add-in document, aimed at the bar commandBar (null: the bar named after the
        /// document) and the group group (null: none).
        /// </summary>
        IAddInUtilities GetContextForAddin(Document doc, string commandBar, string group);
    }
}
