// Stand-in for the Windows desktop: the shell's per-monitor wallpaper object, user32 and shell32,
// which these machines lack. It works on files in the folder that DGM_DESKTOP names (a temp folder
// by default): monitors.txt lists "id width height" for each monitor, wallpapers.txt records
// "id<TAB>path" for each monitor's wallpaper, and recycle/ takes the files sent to the recycle bin.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WindowsAPI
{
    public class ScreenRect
    {
        public string IdCode { get; set; }

        public int W { get; set; }

        public int H { get; set; }
    }

    public static class DesktopWallpaperCom
    {
        internal static string Folder => Environment.GetEnvironmentVariable("DGM_DESKTOP") ?? Path.Combine(Path.GetTempPath(), "dgm-desktop");

        private static string WallpaperFile => Path.Combine(Folder, "wallpapers.txt");

        public static ScreenRect[] GetDeskMonitorIds()
        {
            string path = Path.Combine(Folder, "monitors.txt");
            if (!File.Exists(path)) return Array.Empty<ScreenRect>();
            return File.ReadAllLines(path)
                .Select(x => x.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(x => x.Length == 3)
                .Select(x => new ScreenRect { IdCode = x[0], W = int.Parse(x[1]), H = int.Parse(x[2]) })
                .ToArray();
        }

        /// <summary>
        /// Fails, as the Windows call does, for a missing picture or an unknown monitor.
        /// </summary>
        public static bool SetDesktopWallpaper(string path, string monitorId)
        {
            if (!File.Exists(path) || !GetDeskMonitorIds().Any(x => x.IdCode == monitorId)) return false;
            RecordWallpaper(new[] { monitorId }, path);
            return true;
        }

        internal static void RecordWallpaper(IEnumerable<string> monitorIds, string path)
        {
            Dictionary<string, string> papers = File.Exists(WallpaperFile)
                ? File.ReadAllLines(WallpaperFile).Select(x => x.Split('\t')).Where(x => x.Length == 2).ToDictionary(x => x[0], x => x[1])
                : new Dictionary<string, string>();
            foreach (string id in monitorIds) papers[id] = path;
            File.WriteAllLines(WallpaperFile, papers.Select(x => x.Key + "\t" + x.Value));
        }
    }

    public static class User32
    {
        public const uint SPI_SETDESKWALLPAPER = 0x14;

        /// <summary>
        /// Only SPI_SETDESKWALLPAPER is served: it sets the picture on every monitor.
        /// </summary>
        public static bool SystemParametersInfo(uint uiAction, uint uiParam, string pvParam, uint fWinIni)
        {
            if (uiAction != SPI_SETDESKWALLPAPER || !File.Exists(pvParam)) return false;
            DesktopWallpaperCom.RecordWallpaper(DesktopWallpaperCom.GetDeskMonitorIds().Select(x => x.IdCode), pvParam);
            return true;
        }
    }

    public static class Shell32
    {
        public static bool MoveFilesToRecycle(string[] files)
        {
            string bin = Path.Combine(DesktopWallpaperCom.Folder, "recycle");
            Directory.CreateDirectory(bin);
            foreach (string file in files.Where(File.Exists))
            {
                File.Move(file, Path.Combine(bin, Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(file)));
            }
            return true;
        }
    }
}
