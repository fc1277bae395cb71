/*
 * Removes a Word add-in's per-user traces from the command line: it can run an uninstaller, clear
 * the ClickOnce online cache, and delete matching VSTA, VSTO and ClickOnce deployment registry
 * entries under HKEY_CURRENT_USER. Main parses switches into local flags, then runs the steps in a
 * fixed order: uninstall, cache cleanup, registry collection, then deletion. CollectFromRegistry
 * fills one shared list of key paths that Main later deletes as whole trees, or only prints with
 * /TestOnly. A regex pattern supplied by the user is embedded in several derived regexes, each
 * shaped for the format of one registry value.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace WordCmdBarsCleanup
{
    /// <summary>
    /// Entry point class; Main returns 0 on success and 1 when the arguments are rejected.
    /// </summary>
    class Program
    {
        [DllImport("Dfshim.dll", CharSet = CharSet.Auto)]
        public static extern void CleanOnlineAppCache();

        /// <summary>
        /// Printed to standard error on any unknown switch or invalid combination.
        /// </summary>
        private const string Help = "Parameter: /Uninstall /CleanCache /CleanVsta /CleanWordAddins /TestOnly. CleanVsta example if giving regex (quotes must be given!): \"/CleanVsta Addin1|Addin2\". CleanWordAddins requires CleanVsta.";

        static int Main(string[] args)
        {
            bool uninstall = false;
            bool cleanCache = false;
            bool cleanWordAddins = false;
            bool testOnly = false;
            // A null pattern means no VSTA cleanup was requested, so this single variable serves
            // as both the flag and the pattern.
            string vstaAddinRegex = null;
            // https://msdn.microsoft.com/en-us/library/hh698211.aspx
            // https://msdn.microsoft.com/de-de/library/ms235831.aspx
            for (int i = 0; i < args.Length; i++)
            {

                switch (args[i])
                {
                    case "/Uninstall":
                        uninstall = true;
                        break;
                    case "/CleanCache":
                        cleanCache = true;
                        break;
                    case "/CleanVsta":
                        // A later "/CleanVsta pattern" argument replaces this default, and a later
                        // plain "/CleanVsta" restores it, so the last such switch wins.
                        vstaAddinRegex = "MelteRia"; //Default, can be overriden with the next parameter
                        break;
                    case "/TestOnly":
                        testOnly = true;
                        break;
                    case "/CleanWordAddins":
                        cleanWordAddins = true;
                        break;
                    default:
                        // The pattern must come in the same argument as the switch, which needs
                        // quotes, as in "/CleanVsta Addin1|Addin2"; writing /CleanVsta Addin1
                        // without quotes makes Addin1 a separate unknown argument, so the help
                        // text is printed and 1 is returned.
                        if (args[i].StartsWith("/CleanVsta "))
                        {
                            vstaAddinRegex = args[i].Substring("/CleanVsta ".Length).Trim();
                        }
                        else
                        {
                            System.Console.Error.WriteLine(Help);
                            return 1;
                        }
                        break;
                }
            }

            // With no action requested at all, the help text is shown and 1 is returned; /TestOnly
            // alone is not an action. /CleanWordAddins requires /CleanVsta, wherever it stands.
            if ((vstaAddinRegex == null && !uninstall && !cleanCache) || (cleanWordAddins && vstaAddinRegex == null))
            {
                System.Console.Error.WriteLine(Help);
                return 1;
            }

            //Wie man einen ClickOnce-Bereitstellungseintrag (.vsto) manuell deinstalliert; https://msdn.microsoft.com/de-de/library/6e0cz068.aspx
            if (uninstall)
            {
                // The manifest path under the roaming application data folder is built first
                // because the uninstaller is looked up in the same folder.
                string manifestPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Belrofen", "WordCmdBars", "MelteRia.vsto");
                string uninstaller = Path.Combine(Path.GetDirectoryName(manifestPath), "unins000.exe");
                if (File.Exists(uninstaller))
                {
                    Process uninstallerProcess = new Process();
                    uninstallerProcess.StartInfo.FileName = uninstaller;
                    // WaitForExit makes the next step see the state the uninstaller leaves behind,
                    // so the VSTO uninstall below runs only if the manifest still exists.
                    uninstallerProcess.Start();
                    uninstallerProcess.WaitForExit();
                }
                if (File.Exists(manifestPath))
                {
                    //siehe auch: https://msdn.microsoft.com/en-us/library/hh698199.aspx
                    RegistryKey localMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    // Reads the VSTO runtime installer location from the 32-bit view of
                    // HKEY_LOCAL_MACHINE and then runs that installer with /Uninstall and the
                    // quoted manifest path.
                    string vstoUninstallerPath = localMachineKey.OpenSubKey("SOFTWARE\\Microsoft\\VSTO Runtime Setup\\v4").GetValue("InstallerPath", "").ToString();
                    Process vstoUninstaller = new Process();
                    vstoUninstaller.StartInfo.FileName = vstoUninstallerPath;
                    vstoUninstaller.StartInfo.Arguments = "/Uninstall \"" + manifestPath + "\"";
                    vstoUninstaller.Start();
                    vstoUninstaller.WaitForExit();
                }
            }


            //https://msdn.microsoft.com/en-us/library/ms403250.aspx says:
            //The CleanOnlineAppCache function removes the URL associations for an online application so that future 
            //requests for the application will not use the local cache, even if the user clicks the Offline button 
            //that appears when the machine goes offline.
            if (cleanCache)
            {
                CleanOnlineAppCache();
            }

            //https://msdn.microsoft.com/en-us/library/ms188737.aspx (Storing Settings for Customizations)

            if (vstaAddinRegex != null)
            {
                // deleteKeys holds key paths relative to HKEY_CURRENT_USER that are removed with
                // their whole subtree, and deleteEntries maps one key path to the value names to
                // remove from it.
                List<string> deleteKeys = new List<string>();
                Dictionary<string, List<string>> deleteEntries = new Dictionary<string, List<string>>();
                // The pattern is wrapped in a group before the anchors so that an alternation like
                // Addin1|Addin2 must match the whole name; unwrapped, ^Addin1|Addin2$ would accept
                // anything starting with Addin1.
                Regex regex = new Regex("^(" + vstaAddinRegex + ")$");

                CollectFromRegistry(deleteKeys, regex, "Software\\Microsoft\\VSTA\\Solutions", "ProductName", false);
                string solutionMetadata = "Software\\Microsoft\\VSTO\\SolutionMetadata";
                CollectFromRegistry(deleteKeys, regex, solutionMetadata, "addInName", false);
                try
                {
                    // In SolutionMetadata the add-in's manifest path is the value name, so this
                    // matches a name ending in a slash or backslash, the add-in name and .vsto;
                    // for example, C:\Apps\Addin1.vsto matches the pattern Addin1.
                    Regex regexFile = new Regex(@"[\\/](" + vstaAddinRegex + @")\.vsto$");
                    string[] valueNames = Registry.CurrentUser.OpenSubKey(solutionMetadata).GetValueNames();
                    foreach (string value in valueNames)
                    {
                        if (!regexFile.IsMatch(value))
                        {
                            continue;
                        }
                        if (!deleteEntries.ContainsKey(solutionMetadata))
                        {
                            deleteEntries.Add(solutionMetadata, new List<string>());
                        }
                        deleteEntries[solutionMetadata].Add(value);
                    }
                }
                catch { }

                // Unlike the first regex, this one has no end anchor, so an identity string that
                // only starts with the name and .vsto or .dll still matches.
                Regex regexVsto = new Regex("^(" + vstaAddinRegex + ")\\.(vsto|dll)");

                string deploymentPath = "Software\\Classes\\Software\\Microsoft\\Windows\\CurrentVersion\\Deployment\\SideBySide\\2.0\\";
                string deploymentMetadata = deploymentPath + "PackageMetadata";
                string deploymentComponents = deploymentPath + "Components";
                string deploymentMarks = deploymentPath + "Marks";
                CollectFromRegistry(deleteKeys, regexVsto, deploymentMetadata, "appid", true);
                CollectFromRegistry(deleteKeys, regexVsto, deploymentComponents, "identity", false);
                CollectFromRegistry(deleteKeys, regexVsto, deploymentMarks, "identity", false);
                // Matches the name with .vsto wherever it follows a # in the appid value, because
                // that value does not start with the name.
                Regex regexAssembly = new Regex(@"[#](" + vstaAddinRegex + @")\.(vsto)");
                // Marks is scanned twice, by identity and by appid, and the duplicate check in
                // CollectFromRegistry keeps a key that matches both from being listed twice.
                CollectFromRegistry(deleteKeys, regexAssembly, deploymentMarks, "appid", false);

                if (cleanWordAddins)
                {
                    //If just uninstalled and the user has opened a document that registered an addin, the registry key is not yet deleted. Keeping the registry key causes errors in following loads, so we delete it.
                    string wordAddins = "Software\\Microsoft\\Office\\Word\\Addins";
                    try
                    {
                        // Word add-in subkeys are matched by their names with the fully anchored
                        // regex, not by a value stored inside them.
                        string[] existingAddins = Registry.CurrentUser.OpenSubKey(wordAddins).GetSubKeyNames();
                        foreach (string existingAddin in existingAddins)
                        {
                            if (regex.IsMatch(existingAddin))
                            {
                                deleteKeys.Add(wordAddins + "\\" + existingAddin);
                            }
                        }
                    }
                    catch{}
                }

                // Keys are deleted before values; the values all belong to the SolutionMetadata
                // key itself, which is not in deleteKeys, only its subkeys are.
                foreach (string key in deleteKeys)
                {
                    if (testOnly)
                    {
                        Console.WriteLine(key);
                    }
                    else
                    {
                        Registry.CurrentUser.DeleteSubKeyTree(key);
                    }
                }

                foreach (var item in deleteEntries)
                {
                    foreach (var entry in item.Value)
                    {
                        if (testOnly)
                        {
                            Console.WriteLine(item.Key + " # " + entry);
                        }
                        else
                        {
                            // The key is opened writable for each value, because DeleteValue needs
                            // write access.
                            using (RegistryKey valueKey = Registry.CurrentUser.OpenSubKey(item.Key, true))
                            {
                                valueKey.DeleteValue(entry);
                            }
                        }
                    }
                }
            }

            // Keeps the console window open when run under a debugger, so the output stays
            // visible.
            if(Debugger.IsAttached){
                Console.WriteLine("[Debug] Press a key to exit.");
                Console.ReadKey();
            }
            return 0;
        }

        /// <summary>
        /// Scans each direct subkey of key in HKEY_CURRENT_USER, reads the value named entry, and
        /// adds key\subkey to deleteKeys if the value matches regex. When searchInSubKeys is true,
        /// the values are read one level deeper, but the direct subkey is still the one recorded,
        /// so its whole subtree is deleted. Any exception, including a missing key, ends the scan
        /// of this key silently and keeps the paths added so far.
        /// </summary>
        private static void CollectFromRegistry(List<string> deleteKeys, Regex regex, string key, string entry, bool searchInSubKeys)
        {
            try
            {
                string[] subkeys;
                using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(key))
                {
                    subkeys = parentKey.GetSubKeyNames(); // e.g. HKEY_CURRENT_USER\Software\Microsoft\VSTA\Solutions
                }
                foreach (string subkey in subkeys)
                {
                    var subkeysToCheck = new List<string>();
                    if (searchInSubKeys)
                    {
                        using (RegistryKey packageKey = Registry.CurrentUser.OpenSubKey(key + "\\" + subkey))
                        {
                            foreach (string subSubkey in packageKey.GetSubKeyNames())
                            {
                                subkeysToCheck.Add(subkey + "\\" + subSubkey);

                            }
                        }
                    }
                    else
                    {
                        subkeysToCheck.Add(subkey);
                    }
                    foreach (var subkeyToCheck in subkeysToCheck)
                    {
                        object valueObj;
                        using (RegistryKey keyToCheck = Registry.CurrentUser.OpenSubKey(key + "\\" + subkeyToCheck))
                        {
                            // When the value is absent, this placeholder string is used, so it is
                            // tested against the regex instead of a null.
                            valueObj = keyToCheck.GetValue(entry, "xxNOTFOUNDxx");
                        }
                        string value = valueObj.ToString();
                        if (valueObj is byte[])
                        {
                            // Binary values are decoded both as ASCII and as UTF-8, and the key
                            // matches if either text matches, so byte strings in either encoding
                            // are found.
                            value = System.Text.Encoding.ASCII.GetString((byte[])valueObj);
                            valueObj = System.Text.Encoding.UTF8.GetString((byte[])valueObj);
                        }
                        // The duplicate check matters with searchInSubKeys, where several deeper
                        // keys under one subkey may match but the subkey must appear only once.
                        if ((regex.IsMatch(valueObj.ToString()) || regex.IsMatch(value)) && !deleteKeys.Contains(key + "\\" + subkey))
                        {
                            deleteKeys.Add(key + "\\" + subkey);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
