using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DGMServer;
using Xunit;

namespace DGM.Tests
{
    /// <summary>
    /// Needs the stand-in wallpaper server that tests/run.sh starts.
    /// </summary>
    public class DownloadTests
    {
        private static readonly string RequestLog = Path.Combine(Environment.GetEnvironmentVariable("DGM_WALLPAPER_SERVER") ?? "/tmp/dgm-wallpaper-server", "requests.log");

        [Fact]
        public void NextPaperDownloadsAPictureOfTheMonitorsSizeFromTheHostThatUseIpv6Picks()
        {
            using Desk desk = new Desk("M1", "M2");
            desk.Picture("local.png");
            string downloads = Path.Combine(desk.Root, "downloads");
            Directory.CreateDirectory(downloads);
            DesktopConfig ipv6 = desk.Monitor("M1"), ipv4 = desk.Monitor("M2");
            foreach (DesktopConfig monitor in new[] { ipv6, ipv4 })
            {
                monitor.UseNetPapper = true;
                monitor.LocalTempImagePath = downloads;
            }
            ipv6.UseIpv6 = true;
            ipv4.MinWidth = 300;
            desk.Save(ipv6, ipv4);
            int logged = File.Exists(RequestLog) ? File.ReadAllLines(RequestLog).Length : 0;
            TestService service = new TestService();
            service.Start(desk.ConfigPath);

            service.Command(DGMCommand.nextpaper);
            service.Stop();

            Assert.Equal(new[] { "files.wallpaper.example:8888 /Resouse/RandomPicture/?sl=Vip&w=320&h=180", "store.wallpaper.example /Resouse/RandomPicture/?sl=Vip&w=300&h=180" }, File.ReadAllLines(RequestLog).Skip(logged));
            string[] files = Directory.GetFiles(downloads).OrderBy(x => x).ToArray();
            Assert.Equal(2, files.Length);
            Assert.Equal(files, new[] { desk.Wallpaper("M1"), desk.Wallpaper("M2") }.Select(Path.GetFullPath));
            using Image first = Image.FromStream(new MemoryStream(File.ReadAllBytes(files[0])));
            using Image second = Image.FromStream(new MemoryStream(File.ReadAllBytes(files[1])));
            Assert.Equal(new Size(320, 180), first.Size);
            Assert.Equal(new Size(300, 180), second.Size);
        }

        [Fact]
        public void AFailedDownloadFallsBackToTheLocalPictures()
        {
            using Desk desk = new Desk("M1");
            string local = desk.Picture("local.png");
            DesktopConfig monitor = desk.Monitor("M1");
            monitor.UseNetPapper = true;
            monitor.LocalTempImagePath = Path.Combine(desk.Root, "missing");
            desk.Save(monitor);
            TestService service = new TestService();
            service.Start(desk.ConfigPath);

            service.Command(DGMCommand.nextpaper);
            service.Stop();

            Assert.Equal(local, desk.Wallpaper("M1"));
        }
    }
}
