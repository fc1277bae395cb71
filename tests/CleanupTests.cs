/*
 * Runs WordCmdBarsCleanup.exe under mono as a child process, with HOME and MONO_REGISTRY_PATH
 * pointed into a fresh temp folder so the tool reads and writes a private registry and config
 * tree. Helpers write keys the way Mono's file-based registry keeps them: one folder per key
 * holding a values.xml. Tests then check which folders and values remain after each command line.
 * Each instance gets its own root, which the constructor creates and Dispose deletes recursively.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>Runs WordCmdBarsCleanup.exe as a user does, on a registry and home folder of its own.</summary>
    public class CleanupTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps the roots of separate test instances apart.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "cleanup-" + Guid.NewGuid());
        /// <summary>
        /// These key paths use forward slashes because they become folder paths under root; the
        /// tool prints the same keys back with backslashes and in lower case.
        /// </summary>
        private const string Vsta = "Software/Microsoft/VSTA/Solutions/";
        private const string Metadata = "Software/Microsoft/VSTO/SolutionMetadata";
        private const string Deployment = "Software/Classes/Software/Microsoft/Windows/CurrentVersion/Deployment/SideBySide/2.0/";
        private const string WordAddins = "Software/Microsoft/Office/Word/Addins/";

        public CleanupTests()
        {
            Directory.CreateDirectory(root);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Lowercases the key because Mono's registry stores names in lower case. The default hive
        /// is CurrentUser under the private HOME, and callers pass "hklm/LocalMachine" for machine
        /// keys under MONO_REGISTRY_PATH.
        /// </summary>
        private string KeyPath(string key, string hive = "home/.mono/registry/CurrentUser")
        {
            return Path.Combine(root, hive, key.ToLowerInvariant());
        }

        /// <summary>Writes a key as Mono's registry stores it, with string values given as name, value pairs.</summary>
        private void Key(string key, params string[] values)
        {
            KeyAt(KeyPath(key), values);
        }

        private static void KeyAt(string path, string[] values)
        {
            Directory.CreateDirectory(path);
            string xml = "<values>";
            // Values alternate name, value, so an odd count throws when values[i + 1] is read.
            // Each pair becomes a string value element.
            for (int i = 0; i < values.Length; i += 2)
            {
                xml += "<value name=\"" + values[i] + "\" type=\"string\">" + values[i + 1] + "</value>";
            }
            File.WriteAllText(Path.Combine(path, "values.xml"), xml + "</values>");
        }

        private bool Exists(string key)
        {
            return Directory.Exists(KeyPath(key));
        }

        /// <summary>
        /// Creates one key of each kind the tool inspects for name: the VSTA solution, VSTO
        /// metadata, deployment PackageMetadata with a subkey, Components, two Marks keys (one by
        /// identity and one whose appid URL ends in name.vsto), and a Word Addins key.
        /// </summary>
        private void AllKinds(string name)
        {
            Key(Vsta + name, "ProductName", name);
            Key(Metadata + "/" + name, "addInName", name);
            Key(Deployment + "PackageMetadata/" + name + "/sub", "appid", name + ".vsto, Version=1.0");
            Key(Deployment + "Components/" + name, "identity", name + ".dll, Version=1.0");
            Key(Deployment + "Marks/" + name, "identity", name + ".vsto, Version=1.0");
            Key(Deployment + "Marks/" + name + "App", "appid", "file:///C:/Apps/x#" + name + ".vsto");
            Key(WordAddins + name);
        }

        private string Run(int exitCode, params string[] args)
        {
            // The relative path climbs from the test output folder to the tool's own Debug build
            // output.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../WordCmdBarsCleanup/bin/Debug/net48/WordCmdBarsCleanup.exe");
            // Each argument is quoted, so "/CleanVsta AddinA|AddinB" reaches the tool as one
            // argument with its space.
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + string.Join("\" \"", args) + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["HOME"] = Path.Combine(root, "home");
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(root, "hklm");
            // Without XDG_CONFIG_HOME, the user's config folder resolves to home/.config under the
            // private HOME, which the uninstall test depends on.
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (Process process = Process.Start(start))
            {
                // Stdout is read to the end before stderr, and the two are joined so assertions
                // see both streams.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(exitCode, process.ExitCode);
                return output;
            }
        }

        [Fact]
        public void CleanVstaTestOnlyPrintsMatchesAndDeletesNothing()
        {
            AllKinds("MelteRia");
            AllKinds("Other");
            // The metadata key itself holds values named by manifest URL. Only the MelteRia one
            // should be reported, printed as the key, " # ", and the value name.
            Key(Metadata, "file:///C:/Apps/MelteRia.vsto", "x", "file:///C:/Apps/Other.vsto", "y");

            // /TestOnly prints each match but deletes nothing, as the two asserts that follow
            // confirm.
            string output = Run(0, "/CleanVsta", "/TestOnly");

            var lines = new List<string>(output.Trim().Split('\n'));
            Assert.Equal(new[] {
                @"Software\Microsoft\VSTA\Solutions\melteria",
                @"Software\Microsoft\VSTO\SolutionMetadata\melteria",
                @"Software\Classes\Software\Microsoft\Windows\CurrentVersion\Deployment\SideBySide\2.0\PackageMetadata\melteria",
                @"Software\Classes\Software\Microsoft\Windows\CurrentVersion\Deployment\SideBySide\2.0\Components\melteria",
                @"Software\Classes\Software\Microsoft\Windows\CurrentVersion\Deployment\SideBySide\2.0\Marks\melteria",
                @"Software\Classes\Software\Microsoft\Windows\CurrentVersion\Deployment\SideBySide\2.0\Marks\melteriaapp",
                @"Software\Microsoft\VSTO\SolutionMetadata # file:///C:/Apps/MelteRia.vsto" }, lines);
            Assert.True(Exists(Vsta + "MelteRia"));
            Assert.Contains("MelteRia.vsto", File.ReadAllText(Path.Combine(KeyPath(Metadata), "values.xml")));
        }

        [Fact]
        public void CleanVstaWithPatternDeletesMatchesOnly()
        {
            AllKinds("AddinA");
            AllKinds("AddinB");
            AllKinds("AddinAB");
            Key(Metadata, "file:///C:/Apps/AddinA.vsto", "x", "file:///C:/Apps/AddinAB.vsto", "y");

            // Without /TestOnly nothing is printed. AddinAB survives the pattern AddinA|AddinB,
            // and the Word Addins keys stay because /CleanWordAddins is not given.
            Assert.Equal("", Run(0, "/CleanVsta AddinA|AddinB"));

            foreach (string name in new[] { "AddinA", "AddinB" })
            {
                Assert.False(Exists(Vsta + name));
                Assert.False(Exists(Metadata + "/" + name));
                Assert.False(Exists(Deployment + "PackageMetadata/" + name));
                Assert.False(Exists(Deployment + "Components/" + name));
                Assert.False(Exists(Deployment + "Marks/" + name));
                Assert.False(Exists(Deployment + "Marks/" + name + "App"));
                Assert.True(Exists(WordAddins + name));
            }
            Assert.True(Exists(Vsta + "AddinAB"));
            Assert.True(Exists(Deployment + "Marks/AddinAB"));
            string values = File.ReadAllText(Path.Combine(KeyPath(Metadata), "values.xml"));
            Assert.DoesNotContain("AddinA.vsto", values);
            Assert.Contains("AddinAB.vsto", values);
        }

        [Fact]
        public void CleanWordAddinsWorksInEitherOrder()
        {
            // Mono's registry keeps key names in lower case, so the pattern is written in lower case.
            Key(WordAddins + "melteria");
            Key(WordAddins + "melteria.connect");

            // Only melteria is listed, not melteria.connect, even though /CleanWordAddins comes
            // before /CleanVsta in the arguments.
            Assert.Equal("Software\\Microsoft\\Office\\Word\\Addins\\melteria\n", Run(0, "/CleanWordAddins", "/CleanVsta melteria", "/TestOnly"));
            Assert.True(Exists(WordAddins + "melteria"));

            // With the arguments reversed, the same key is deleted and melteria.connect still
            // stays.
            Run(0, "/CleanVsta melteria", "/CleanWordAddins");
            Assert.False(Exists(WordAddins + "melteria"));
            Assert.True(Exists(WordAddins + "melteria.connect"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UninstallRunsTheUninstallerThenVstoWhileTheManifestStays(bool uninstallerRemovesManifest)
        {
            string folder = Path.Combine(root, "home/.config/Belrofen/WordCmdBars");
            string manifest = Path.Combine(folder, "MelteRia.vsto");
            string log = Path.Combine(root, "log");
            string vsto = Path.Combine(root, "vstoinstaller");
            Directory.CreateDirectory(folder);
            File.WriteAllText(manifest, "");
            // The uninstaller is a shell script that logs its arguments and, in the true case,
            // deletes the manifest. The vsto step is expected only when the manifest is still
            // there afterwards.
            Script(Path.Combine(folder, "unins000.exe"), "echo unins000 \"$@\" >> " + log + (uninstallerRemovesManifest ? "; rm " + manifest : ""));
            Script(vsto, "echo vsto \"$@\" >> " + log);
            // The VSTO installer is found through InstallerPath under the LocalMachine hive.
            KeyAt(KeyPath("SOFTWARE/Microsoft/VSTO Runtime Setup/v4", "hklm/LocalMachine"), new[] { "InstallerPath", vsto });

            Run(0, "/Uninstall");

            string expected = "unins000\n" + (uninstallerRemovesManifest ? "" : "vsto /Uninstall " + manifest + "\n");
            Assert.Equal(expected, File.ReadAllText(log));
        }

        private static void Script(string path, string command)
        {
            File.WriteAllText(path, "#!/bin/sh\n" + command + "\n");
            // chmod makes the script executable so the tool can start it.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }

        [Fact]
        public void CleanCacheCallsCleanOnlineAppCache()
        {
            Assert.Equal("Dfshim: CleanOnlineAppCache called\n", Run(0, "/CleanCache"));
        }

        [Theory]
        [InlineData("/TestOnly")]
        [InlineData("/Unknown")]
        [InlineData("/CleanWordAddins")]
        public void WithoutActionOrWithUnknownArgumentShowsHelp(string argument)
        {
            // Each of these arguments alone, including /CleanWordAddins, prints help that starts
            // with the /Uninstall parameter and exits with code 1.
            Assert.StartsWith("Parameter: /Uninstall", Run(1, argument));
        }
    }
}
