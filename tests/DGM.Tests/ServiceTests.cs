using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DGMServer;
using Xunit;

namespace DGM.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void TimerSwitchesTheFirstDueMonitorAndSavesTheConfigAndStopSavesIt()
        {
            using Desk desk = new Desk("M1", "M2", "M3");
            desk.Picture("a.png");
            desk.Picture("b.png");
            DesktopConfig notDue = desk.Monitor("M1");
            DesktopConfig due = desk.Monitor("M2");
            DesktopConfig dueLater = desk.Monitor("M3");
            due.LastSetTime = dueLater.LastSetTime = DateTime.Now.AddMinutes(-31);
            desk.Save(notDue, due, dueLater);
            TestService service = new TestService();
            service.Start("", desk.ConfigPath);

            for (int i = 0; i < 75 && desk.Load().DeskConfigs[1].CurrentPapper == null; i++) Thread.Sleep(1000);

            Assert.NotNull(desk.Wallpaper("M2"));
            Assert.Equal(desk.Wallpaper("M2"), desk.Load().DeskConfigs[1].CurrentPapper);
            Assert.Null(desk.Wallpaper("M1"));
            Assert.Null(desk.Wallpaper("M3"));
            File.Delete(desk.ConfigPath);
            service.Stop();
            Assert.Equal(desk.Wallpaper("M2"), desk.Load().DeskConfigs[1].CurrentPapper);
        }

        [Fact]
        public void StartWithoutAnExistingConfigUsesDefConfigBesideTheExe()
        {
            using Desk desk = new Desk();
            string defConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "def.config");
            File.Delete(defConfig);
            TestService service = new TestService();
            service.Start(Path.Combine(desk.Root, "missing.config"));

            service.Command(DGMCommand.syncconfig);
            service.Stop();

            Assert.True(File.Exists(defConfig));
            File.Delete(defConfig);
        }

        [Fact]
        public void NextDeleteAndFavouriteActOnEveryEnabledMonitor()
        {
            using Desk desk = new Desk("M1", "M2", "M3");
            foreach (string name in new[] { "a.png", "b.png", "c.png", "d.png" }) desk.Picture(name);
            DesktopConfig disabled = desk.Monitor("M3");
            disabled.Enabled = false;
            desk.Save(desk.Monitor("M1"), desk.Monitor("M2"), disabled);
            TestService service = new TestService();
            service.Start(desk.ConfigPath);

            service.Command(DGMCommand.nextpaper);
            string first = desk.Wallpaper("M1");
            Assert.NotNull(first);
            Assert.NotNull(desk.Wallpaper("M2"));
            Assert.Null(desk.Wallpaper("M3"));

            service.Command(DGMCommand.favoritepapper);
            service.Command(DGMCommand.favoritepapper);
            service.Command(DGMCommand.syncconfig);
            Assert.Equal(new[] { desk.Wallpaper("M1"), desk.Wallpaper("M2") }.Distinct().OrderBy(x => x), desk.Load().FavoritePappers.OrderBy(x => x));

            service.Command(DGMCommand.deletepaper);
            Assert.False(File.Exists(first));
            Assert.NotEqual(first, desk.Wallpaper("M1"));
            service.Stop();
        }

        [Fact]
        public void PerScreenCommandsActOnOneMonitorByPositionEvenWhenDisabled()
        {
            using Desk desk = new Desk("M1", "M2");
            foreach (string name in new[] { "a.png", "b.png", "c.png" }) desk.Picture(name);
            DesktopConfig disabled = desk.Monitor("M2");
            disabled.Enabled = false;
            desk.Save(desk.Monitor("M1"), disabled);
            TestService service = new TestService();
            service.Start(desk.ConfigPath);

            service.Command(DGMCommand.s2nextpaper);
            service.Command(DGMCommand.s9nextpaper);
            string second = desk.Wallpaper("M2");
            Assert.Null(desk.Wallpaper("M1"));
            Assert.NotNull(second);

            service.Command(DGMCommand.s2favpapper);
            service.Command(DGMCommand.s2deletepaper);
            service.Command(DGMCommand.syncconfig);
            Assert.Equal(new[] { second }, desk.Load().FavoritePappers);
            Assert.False(File.Exists(second));
            Assert.NotEqual(second, desk.Wallpaper("M2"));
            Assert.Null(desk.Wallpaper("M1"));
            service.Stop();
        }

        [Fact]
        public void PicksOnlyPicturesOfTheMonitorsSizeAndShapeAndNotTheCurrentOneAgain()
        {
            using Desk desk = new Desk("M1");
            string[] fitting = { desk.Picture("sub/a.jpg"), desk.Picture("b.jpeg"), desk.Picture("c.bmp"), desk.Picture("d.png", 400, 220), desk.Picture("gone.png") };
            desk.Picture("e.gif");
            desk.Picture("f.PNG");
            desk.Picture("tooWide.png", 500, 180);
            desk.Picture("wrongShape.png", 420, 120);
            desk.Save(desk.Monitor("M1"));
            TestService service = new TestService();
            service.Start(desk.ConfigPath);
            service.Command(DGMCommand.nextpaper);
            if (desk.Wallpaper("M1") == fitting[4]) service.Command(DGMCommand.nextpaper);
            File.Delete(fitting[4]);

            List<string> picks = new List<string>();
            for (int i = 0; i < 40; i++)
            {
                service.Command(DGMCommand.nextpaper);
                picks.Add(desk.Wallpaper("M1"));
            }

            Assert.Equal(fitting.Take(4).OrderBy(x => x), picks.Distinct().OrderBy(x => x));
            Assert.All(picks.Zip(picks.Skip(1), (x, y) => x != y), Assert.True);
            service.Stop();
        }
    }
}
