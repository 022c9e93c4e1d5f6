using System;
using System.IO;
using Xunit;

namespace ZalnoLia.Tests
{
    public class AppConfigTests
    {
        private class Settings : AppConfig
        {
            public static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "zalnolia-" + Guid.NewGuid().ToString("N") + ".config");

            protected override string ConfigSavePath => Path;

            public string Name { get; set; }

            public int Count { get; set; }
        }

        [Fact]
        public void SaveAndLoadThroughTheSubclassPathKeepingValuesTheFileLacks()
        {
            new Settings { Name = "saved", Count = 3 }.Save();
            Settings loaded = new Settings();
            loaded.Load();
            Assert.Equal(("saved", 3), (loaded.Name, loaded.Count));

            File.WriteAllText(Settings.Path, "{\"Count\":5}");
            Settings partial = new Settings { Name = "kept" };
            partial.Load();
            File.Delete(Settings.Path);

            Assert.Equal(("kept", 5), (partial.Name, partial.Count));
        }
    }
}
