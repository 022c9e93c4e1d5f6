/*
 * Holds the service's saved settings: one DesktopConfig per screen plus a favourites list, stored
 * as JSON through Newtonsoft.Json. LoadFrom falls back to an empty config when the path is blank
 * or the file is missing. SetScreenCodes rebuilds the per-screen list for a given set of screens
 * and keeps existing entries by screen code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using WindowsAPI;

namespace DGMServer
{
    public class DGMConfig
    {
        
        public void SetFavorite(string path)
        {
            // Union keeps each path once, so favouriting the same picture twice leaves one entry;
            // a null list counts as empty.
            FavoritePappers = (FavoritePappers ?? Array.Empty<string>()).Union(new string[] { path }).ToArray();
        }

        public void SetScreenCodes(ScreenRect[] codes)
        {
            List<DesktopConfig> ndc = new List<DesktopConfig>();
            foreach (ScreenRect sc in codes)
            {
                // Entries are matched by ScreenCode, so a screen not passed in drops out and a new
                // one gets defaults; the result follows the order of the codes.
                DesktopConfig ddc = DeskConfigs?.FirstOrDefault(x => x.ScreenCode == sc.IdCode) ?? GetDefDesktopConfig(sc);
                ndc.Add(ddc);
            }
            DeskConfigs = ndc.ToArray();
        }

        public DesktopConfig[] DeskConfigs { get; set; } = Array.Empty<DesktopConfig>();

        public string[] FavoritePappers { get; set; } = Array.Empty<string>();

        public void SaveTo(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return;
            System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(this));
        }

        public static DGMConfig GetDefConfig()
        {
            return new DGMConfig() { DeskConfigs = Array.Empty<DesktopConfig>() };
        }

        public static DesktopConfig GetDefDesktopConfig(ScreenRect sc)
        {
            // Defaults use the screen's own size as the target size and a 30-minute interval; the
            // Wallpaper folder beside the executable is created if needed and is both download
            // target and only scanned folder.
            string path = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\Wallpaper";
            if (!System.IO.Directory.Exists(path)) System.IO.Directory.CreateDirectory(path);
            DesktopConfig rtv = new DesktopConfig();
            rtv.IntervalTime = 30;
            rtv.Enabled = true;
            rtv.LastSetTime = DateTime.Now;
            rtv.ScreenCode = sc.IdCode;
            rtv.MinHight = (uint)(sc.H);
            rtv.MinWidth= (uint)(sc.W);
            rtv.LocalTempImagePath = path;
            rtv.DirPaths = new string[] { path };
            rtv.UseIpv6 = true;
            rtv.UseNetPapper = true;
            rtv.PapperLevel = WebPapperLevel.Vip;
            return rtv;
        }

        public static readonly string[] PictureExtensions = new string[] { ".png", ".jpg", ".jpeg", ".bmp" };

        public static DGMConfig LoadFrom(string path)
        {
            if (!string.IsNullOrWhiteSpace(path) && System.IO.File.Exists(path))
                return JsonConvert.DeserializeObject<DGMConfig>(System.IO.File.ReadAllText(path));
            else
                return GetDefConfig();
        }
    }
}
