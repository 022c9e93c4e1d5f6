using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using DGMController;
using DGMServer;
using Microsoft.Win32;
using Xunit;

namespace DGM.Tests
{
    /// <summary>
    /// The controller's service calls and the quick-menu command, through the stand-in service
    /// manager and the service's own exe, as the controller installs and starts it.
    /// </summary>
    public class ControllerTests
    {
        /// <summary>
        /// TrimEnd plus "/" leaves exactly one trailing slash, so "/x/bin" and "/x/bin//" both
        /// become "/x/bin/", and plain concatenation with a file name works.
        /// </summary>
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/') + "/";

        private static readonly string DefConfig = Path.Combine(Folder, "def.config");

        /// <summary>
        /// Installs (or with -u removes) the service through DGMSController in an AppDomain based on
        /// the given program folder (this one by default), as a controller run from there does.
        /// Returns what InstallUtil printed.
        /// </summary>
        private static string[] Install(bool uninstall = false, string folder = null)
        {
            // ApplicationBase makes the controller resolve the program's files from that folder;
            // the recorded Path that the Program Files test checks depends on it.
            AppDomain domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = folder ?? Folder });
            try
            {
                // The callback takes no arguments, so the flag goes in and the printed lines come
                // out through domain data; a bool and a string[] both cross the domain boundary by
                // value.
                domain.SetData("uninstall", uninstall);
                domain.DoCallBack(InstallInThisDomain);
                return (string[])domain.GetData("lines");
            }
            finally
            {
                // Unloading in finally drops the domain even when the install throws, and that
                // exception still reaches the test.
                AppDomain.Unload(domain);
            }
        }

        private static void InstallInThisDomain()
        {
            List<string> lines = new List<string>();
            if ((bool)AppDomain.CurrentDomain.GetData("uninstall")) DGMSController.UnInstallServer(lines.Add);
            else DGMSController.InstallServer(lines.Add);
            AppDomain.CurrentDomain.SetData("lines", lines.ToArray());
        }

        private static string RunQuickMenu(string arg)
        {
            using Process p = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Folder, "DGMQuickMenuCommand.exe")}\" {arg}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Output and error are joined, so an empty result means the command printed nothing on
            // either stream. WaitForExit comes after the reads so that ExitCode is available.
            string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
            p.WaitForExit();
            // Every quick-menu run therefore also requires exit code 0, including the run with no
            // installed service.
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        [Fact]
        public void TheStartPageIsCompiledWhereAppXamlsStartupUriLooks()
        {
            string startup = (string)XDocument.Load(Path.Combine(Folder, "App.xaml")).Root.Attribute("StartupUri");
            using Stream resources = typeof(QuickMenuManager).Assembly.GetManifestResourceStream("DGMController.g.resources");
            using ResourceReader pages = new ResourceReader(resources);

            // BAML keys in g.resources are lower case with the .baml extension, so a StartupUri of
            // "Views/Main.xaml" is looked for as "views/main.baml".
            Assert.Contains(Path.ChangeExtension(startup, ".baml").ToLowerInvariant(), pages.Cast<DictionaryEntry>().Select(x => (string)x.Key));
        }

        [Fact]
        public void InstallUtilListsTheServiceWithDesktopInteractAndUninstallRemovesIt()
        {
            using Desk desk = new Desk();
            // The programs stand in a folder whose path holds a space.
            string programs = Path.Combine(desk.Root, "Program Files") + "/";
            Directory.CreateDirectory(programs);
            // GetFiles is not recursive, so only the top-level files of the test folder are
            // copied.
            foreach (string file in Directory.GetFiles(Folder)) File.Copy(file, programs + Path.GetFileName(file));
            string[] lines = Install(folder: programs);

            // x?. is used because some printed lines may be null.
            Assert.Contains(lines, x => x?.Contains("DGM壁纸切换服务") == true);
            using (DGMSController found = DGMSController.FindServer()) Assert.NotNull(found);
            string[] record = File.ReadAllLines(Path.Combine(desk.Root, "services", "DGM壁纸切换服务.service"));
            Assert.Contains("DesktopInteract=True", record);
            Assert.Contains("Path=" + Path.GetFullPath(programs + "DGMServer.exe"), record);
            Install(uninstall: true, folder: programs);
            Assert.Null(DGMSController.FindServer());
        }

        [Fact]
        public void QuickMenuCommandsReachTheRunningService()
        {
            using Desk desk = new Desk("M1", "M2");
            // Each monitor has its own pictures, so that neither picks the other's.
            foreach (string name in new[] { "a.png", "b.png", "c.png", "../own/d.png", "../own/e.png" }) desk.Picture(name);
            DesktopConfig monitor1 = desk.Monitor("M1");
            monitor1.DirPaths = new[] { Path.Combine(desk.Root, "own") };
            // The config is saved before the service is installed and started, so that it starts
            // with both monitors.
            new DGMConfig { DeskConfigs = new[] { monitor1, desk.Monitor("M2") } }.SaveTo(DefConfig);
            Install();
            using DGMSController controller = DGMSController.FindServer();
            Assert.True(controller.Start());
            try
            {
                RunQuickMenu("nextpaper");
                // nextpaper, with no monitor number, must give both monitors a wallpaper.
                string first = desk.Wallpaper("M1"), second = desk.Wallpaper("M2");
                Assert.NotNull(first);
                Assert.NotNull(second);
                // s2nextpaper acts on the second monitor only, so M1's picture must stay as it
                // was.
                RunQuickMenu("s2nextpaper");
                Assert.Equal(first, desk.Wallpaper("M1"));
                Assert.NotEqual(second, desk.Wallpaper("M2"));
                second = desk.Wallpaper("M2");
                RunQuickMenu("s2favpapper");
                RunQuickMenu("favoritepapper");
                // s2deletepaper removes M2's current file and gives M2 another one, while M1 keeps
                // its picture.
                RunQuickMenu("s2deletepaper");
                Assert.False(File.Exists(second));
                Assert.Equal(first, desk.Wallpaper("M1"));
                string third = desk.Wallpaper("M2");
                // deletepaper, with no monitor number, removes the current picture of both
                // monitors, here first and third.
                RunQuickMenu("deletepaper");
                Assert.False(File.Exists(first));
                Assert.False(File.Exists(third));
                Assert.True(controller.Stop());
                // Favourites are read only after Stop returns, and first and second must each
                // appear exactly once.
                Assert.Equal(new[] { first, second }.OrderBy(x => x), DGMConfig.LoadFrom(DefConfig).FavoritePappers.OrderBy(x => x));
            }
            finally
            {
                // Its result is ignored, so this also runs after the Stop inside try has already
                // stopped the service.
                controller.Stop();
                File.Delete(DefConfig);
            }
        }

        [Fact]
        public void ControllerCallsReachTheServiceAsTheirCommands()
        {
            using Desk desk = new Desk("M1", "M2");
            string own = Path.Combine(desk.Root, "own");
            // a is the only picture in M1's own folder, so any switch on M1 must pick it.
            string a = desk.Picture("../own/a.png");
            foreach (string name in new[] { "b.png", "c.png", "d.png" }) desk.Picture(name);
            DesktopConfig first = desk.Monitor("M1");
            first.DirPaths = new[] { own };
            new DGMConfig { DeskConfigs = new[] { first, desk.Monitor("M2") } }.SaveTo(DefConfig);
            Install();
            using DGMSController controller = DGMSController.FindServer();
            // Installing registers the service but does not start it.
            Assert.False(controller.IsRunning);
            Assert.True(controller.Start());
            try
            {
                Assert.True(controller.IsRunning);
                // Monitor indexes are zero-based: 1 is M2, so M1 has no wallpaper yet.
                Assert.True(controller.SwitchToNextPaper(1));
                Assert.Null(desk.Wallpaper("M1"));
                string second = desk.Wallpaper("M2");
                controller.SetFavorite(1);
                controller.DeletePaper(1);
                Assert.False(File.Exists(second));
                Assert.NotEqual(second, desk.Wallpaper("M2"));

                controller.SwitchToNextPaper(0);
                Assert.Equal(a, desk.Wallpaper("M1"));
                File.Delete(a);
                string b = desk.Picture("../own/b.png");
                // UpdatePaperList makes the service take up b after a was deleted; the next switch
                // on M1 must pick b.
                controller.UpdatePaperList();
                controller.SwitchToNextPaper(0);
                Assert.Equal(b, desk.Wallpaper("M1"));
                // SyncConfig writes the service's state without stopping it, keeping second as a
                // favourite although its file was deleted.
                controller.SyncConfig();
                DGMConfig synced = DGMConfig.LoadFrom(DefConfig);
                Assert.Equal(new[] { second }, synced.FavoritePappers);
                Assert.Equal(b, synced.DeskConfigs[0].CurrentPapper);

                first.DirPaths = new[] { desk.Pictures };
                new DGMConfig { DeskConfigs = new[] { first } }.SaveTo(DefConfig);
                // ReloadConfig makes the running service read the new single-monitor config, so M1
                // now draws from Pictures.
                controller.ReloadConfig();
                controller.SwitchToNextPaper(0);
                Assert.Equal(desk.Pictures, Path.GetDirectoryName(desk.Wallpaper("M1")));
                Assert.True(controller.Stop());
                Assert.False(controller.IsRunning);

                // Started and stopped elsewhere, as from the service manager.
                using (DGMSController other = DGMSController.FindServer()) Assert.True(other.Start());
                // controller saw the service stopped just before, so a true answer here shows
                // IsRunning does not keep its earlier result after another instance has started
                // the service.
                Assert.True(controller.IsRunning);
                using (DGMSController other = DGMSController.FindServer()) Assert.True(other.Stop());
                Assert.True(controller.Start());
                Assert.True(controller.IsRunning);
            }
            finally
            {
                controller.Stop();
                File.Delete(DefConfig);
            }
        }

        [Fact]
        public void MenuEntriesAreAddedReportedAndRemovedUnderTheDesktopBackground()
        {
            // The key always stands on Windows. Mono drops a key's handle when any other handle to it
            // closes, so each read below opens its own.
            const string shell = @"Directory\Background\shell\";
            Registry.ClassesRoot.CreateSubKey(shell).Dispose();
            QuickMenuManager menus = new QuickMenuManager();
            // As MainWindow names desktop 2's entries.
            string[] perDesktop = { $"{DGMCommand.s1nextpaper + 1}", $"{DGMCommand.s1deletepaper + 1}", $"{DGMCommand.s1favpapper + 1}" };
            // Entries that a failed run left behind would be kept as they are.
            foreach (string entry in perDesktop.Concat(new[] { "openpaperui", "favoritepapper" })) Registry.ClassesRoot.DeleteSubKeyTree(shell + entry, false);

            Assert.True(menus.SetOpenPaperUi(true));
            Assert.True(menus.SetMenuCommand(true, "favoritepapper", "收藏当前壁纸", "Q"));
            // Each perDesktop name is the enum value after its s1 value, formatted as its name;
            // for example s1favpapper + 1 gives "s2favpapper", the key opened below.
            foreach (string command in perDesktop) Assert.True(menus.SetMenuCommand(true, command, command, "B"));
            menus.GetPaperMenus();

            Assert.True(menus.openpaperui && menus.favoritepapper && menus.snextpaper && menus.sdeletepaper && menus.sfavoritepapper);
            // Of the entries that cover every desktop, only favoritepapper was added, so nextpaper
            // and deletepaper stay false.
            Assert.False(menus.nextpaper || menus.deletepaper);
            using (RegistryKey entry = Registry.ClassesRoot.OpenSubKey(shell + "s2favpapper"))
            {
                // The title is followed by the access key in "(&B)" form.
                Assert.Equal("s2favpapper(&B)", entry.GetValue(""));
                Assert.EndsWith("DGMQuickMenuCommand.exe", (string)entry.GetValue("icon"));
                Assert.Equal("\"" + entry.GetValue("icon") + "\" s2favpapper", entry.OpenSubKey("command").GetValue(""));
            }
            // openpaperui points at the controller exe, not at the quick-menu exe.
            using (RegistryKey entry = Registry.ClassesRoot.OpenSubKey(shell + "openpaperui")) Assert.EndsWith("DGMController.exe", (string)entry.GetValue("icon"));

            Assert.True(menus.SetOpenPaperUi(false));
            Assert.True(menus.SetMenuCommand(false, "favoritepapper", "收藏当前壁纸"));
            foreach (string command in perDesktop) Assert.True(menus.SetMenuCommand(false, command, command));
            menus.GetPaperMenus();
            Assert.False(menus.openpaperui || menus.favoritepapper || menus.snextpaper || menus.sdeletepaper || menus.sfavoritepapper);
            // Holds only if nothing else is left under the background shell key.
            using (RegistryKey entries = Registry.ClassesRoot.OpenSubKey(shell)) Assert.Empty(entries.GetSubKeyNames());
        }

        [Fact]
        public void QuickMenuCommandExitsQuietlyWithNoInstalledService()
        {
            using Desk desk = new Desk();

            // A Desk with no monitors also points DGM_SERVICES at an empty folder, so no service
            // is found and the command must print nothing and exit with 0.
            Assert.Equal(string.Empty, RunQuickMenu("nextpaper"));
        }
    }
}
