using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DGMServer;
using Xunit;

// The stand-ins take their folders from the environment, which every test sets anew.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DGM.Tests
{
    /// <summary>
    /// A fresh stand-in desktop and service-record folder, a picture folder and a config path,
    /// all in one temp folder.
    /// </summary>
    public sealed class Desk : IDisposable
    {
        public Desk(params string[] monitors)
        {
            this.Root = Path.Combine(Path.GetTempPath(), "dgm-test-" + Guid.NewGuid().ToString("N"));
            this.Pictures = Path.Combine(this.Root, "pics");
            this.ConfigPath = Path.Combine(this.Root, "dgm.config");
            Directory.CreateDirectory(this.Pictures);
            Directory.CreateDirectory(Path.Combine(this.Root, "desk"));
            Environment.SetEnvironmentVariable("DGM_DESKTOP", Path.Combine(this.Root, "desk"));
            Environment.SetEnvironmentVariable("DGM_SERVICES", Path.Combine(this.Root, "services"));
            File.WriteAllLines(Path.Combine(this.Root, "desk", "monitors.txt"), monitors.Select(x => x + " 320 180"));
        }

        public string Root { get; }

        public string Pictures { get; }

        public string ConfigPath { get; }

        /// <summary>
        /// A picture of the given size in Pictures, saved in the format its extension names.
        /// </summary>
        public string Picture(string name, int width = 320, int height = 180)
        {
            string path = Path.GetFullPath(Path.Combine(this.Pictures, name));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using Bitmap bitmap = new Bitmap(width, height);
            bitmap.Save(path, Path.GetExtension(path) == ".jpg" ? ImageFormat.Jpeg : Path.GetExtension(path) == ".bmp" ? ImageFormat.Bmp : ImageFormat.Png);
            return path;
        }

        /// <summary>
        /// An enabled 320x180 monitor on Pictures, not yet due, with downloads off.
        /// </summary>
        public DesktopConfig Monitor(string id) => new DesktopConfig
        {
            ScreenCode = id,
            Enabled = true,
            IntervalTime = 30,
            LastSetTime = DateTime.Now,
            MinWidth = 320,
            MinHight = 180,
            DirPaths = new[] { this.Pictures },
            LocalTempImagePath = this.Pictures,
            PapperLevel = WebPapperLevel.Vip
        };

        public void Save(params DesktopConfig[] monitors) => new DGMConfig { DeskConfigs = monitors }.SaveTo(this.ConfigPath);

        public DGMConfig Load() => DGMConfig.LoadFrom(this.ConfigPath);

        /// <summary>
        /// The wallpaper that the stand-in desktop records for a monitor, or null.
        /// </summary>
        public string Wallpaper(string monitorId)
        {
            string path = Path.Combine(this.Root, "desk", "wallpapers.txt");
            return File.Exists(path) ? File.ReadAllLines(path).Select(x => x.Split('\t')).FirstOrDefault(x => x[0] == monitorId)?[1] : null;
        }

        public void Dispose() => Directory.Delete(this.Root, true);
    }

    /// <summary>
    /// The service, called as its host calls it.
    /// </summary>
    public sealed class TestService : DGMMainServer
    {
        public void Start(params string[] args) => this.OnStart(args);

        public void Command(DGMCommand command) => this.OnCustomCommand((int)command);

        public new void Stop() => this.OnStop();
    }
}
