/*
 * Runs as a Windows service that changes desktop wallpapers per screen. A one-minute timer finds a
 * screen whose interval has passed, sets its next picture and then saves the config. Custom
 * commands force a change, delete or favourite the current picture, rescan folders, or reload and
 * save the config. SetToNextPapper tries a network download first when enabled and otherwise draws
 * a random picture from the screen's cached Pappers list, which UpdatePappers fills from its
 * folders. Config is loaded in OnStart and written back in OnStop.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Text;
using WindowsAPI;
using ZalnoLia;

namespace DGMServer
{
    public partial class DGMMainServer : ServiceBase
    {
        /// <summary>
        /// Path chosen in OnStart; every save and reload in this class uses it.
        /// </summary>
        private string cfgpath;
        private DGMConfig Config;
        private readonly System.Timers.Timer TmDGManager;

        public DGMMainServer()
        {
            // Each tick changes at most one screen, so screens that fall due together are served
            // on successive ticks.
            this.TmDGManager = new System.Timers.Timer()
            {
                AutoReset = true,
                Enabled = true,
                Interval = 60 * 1000
            };
            this.TmDGManager.Elapsed += this.TmDGManager_Tick;
            this.InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            // Restarts the timer after an earlier OnStop, because the constructor enables it only
            // once.
            if (!this.TmDGManager.Enabled) this.TmDGManager.Start();
            // The first argument naming an existing file becomes the config path; otherwise
            // def.config beside the executable is used, and LoadFrom gives defaults if that file
            // does not exist yet.
            this.cfgpath = args.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x) && System.IO.File.Exists(x));
            if (string.IsNullOrWhiteSpace(this.cfgpath)) {
                this.cfgpath = AppDomain.CurrentDomain.BaseDirectory + "\\def.config";
            };
            this.Config = DGMConfig.LoadFrom(this.cfgpath);
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            // Writes each screen's CurrentPapper and LastSetTime back to the same path before the
            // timer stops.
            this.Config.SaveTo(this.cfgpath);
            this.TmDGManager.Stop();
            base.OnStop();
        }

        /// <summary>
        /// Exceptions from any command are swallowed, so a bad command or a failed file delete does
        /// not stop the service. Commands and ticks run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override void OnCustomCommand(int command)
        {
            try { 
                // An int outside the enum still casts and falls to default, which does nothing.
                switch ((DGMCommand)command)
                {
                    case DGMCommand.syncconfig: 
                        this.Config.SaveTo(this.cfgpath);
                        break;
                    case DGMCommand.reloadconfig:
                        // Replaces the whole config, so every screen's Pappers list starts empty
                        // and is refilled on its next change.
                        this.Config = DGMConfig.LoadFrom(this.cfgpath);
                        break;
                    case DGMCommand.updatelist:
                        // Rescans folders of enabled screens without changing any wallpaper.
                        foreach (DesktopConfig item in this.Config.DeskConfigs.Where(x => x.Enabled))
                        {
                            this.UpdatePappers(item);
                        }
                        break;
                    case DGMCommand.nextpaper:
                        foreach (DesktopConfig item in this.Config.DeskConfigs.Where(x => x.Enabled)) {
                            this.SetToNextPapper(item);
                        };
                        break;
                    case DGMCommand.s1nextpaper:
                    case DGMCommand.s2nextpaper:
                    case DGMCommand.s3nextpaper:
                    case DGMCommand.s4nextpaper:
                    case DGMCommand.s5nextpaper:
                    case DGMCommand.s6nextpaper:
                    case DGMCommand.s7nextpaper:
                    case DGMCommand.s8nextpaper:
                    case DGMCommand.s9nextpaper:
                        // s1 maps to index 0 and s9 to index 8. Per-screen commands ignore Enabled.
                        int nextindex = command - (int)DGMCommand.s1nextpaper;
                        // Example: s3nextpaper is 131, and 131 minus 129 gives index 2, the third
                        // DeskConfigs entry; an index past the array end does nothing.
                        if (nextindex < this.Config.DeskConfigs.Length) this.SetToNextPapper(this.Config.DeskConfigs[nextindex]);
                        break;
                    case DGMCommand.deletepaper:
                        foreach (DesktopConfig item in this.Config.DeskConfigs.Where(x => x.Enabled)) {
                            // The old file is deleted only if the picture actually changed, so a
                            // screen left on the same picture keeps its file; a null CurrentPapper
                            // fails File.Exists and deletes nothing.
                            string oldpapper = item.CurrentPapper;
                            this.SetToNextPapper(item);
                            if (item.CurrentPapper != oldpapper && System.IO.File.Exists(oldpapper)) System.IO.File.Delete(oldpapper);
                        };
                        break;
                    case DGMCommand.s1deletepaper:
                    case DGMCommand.s2deletepaper:
                    case DGMCommand.s3deletepaper:
                    case DGMCommand.s4deletepaper:
                    case DGMCommand.s5deletepaper:
                    case DGMCommand.s6deletepaper:
                    case DGMCommand.s7deletepaper:
                    case DGMCommand.s8deletepaper:
                    case DGMCommand.s9deletepaper:
                        // s1 maps to index 0.
                        int deleteindex = command - (int)DGMCommand.s1deletepaper;
                        if (deleteindex < this.Config.DeskConfigs.Length) {
                            // Same delete rule as above, applied to the one indexed screen.
                            string oldpapper = this.Config.DeskConfigs[deleteindex].CurrentPapper;
                            this.SetToNextPapper(this.Config.DeskConfigs[deleteindex]);
                            if (this.Config.DeskConfigs[deleteindex].CurrentPapper != oldpapper && System.IO.File.Exists(oldpapper)) System.IO.File.Delete(oldpapper);
                        };
                        break;
                    case DGMCommand.favoritepapper:
                        foreach (DesktopConfig item in this.Config.DeskConfigs.Where(x => x.Enabled)) { 
                            // Only the in-memory list changes; it reaches the file on the next
                            // tick, syncconfig or stop.
                            this.Config.SetFavorite(item.CurrentPapper);
                        };
                        break;
                    case DGMCommand.s1favpapper:
                    case DGMCommand.s2favpapper:
                    case DGMCommand.s3favpapper:
                    case DGMCommand.s4favpapper:
                    case DGMCommand.s5favpapper:
                    case DGMCommand.s6favpapper:
                    case DGMCommand.s7favpapper:
                    case DGMCommand.s8favpapper:
                    case DGMCommand.s9favpapper:
                        // s1 maps to index 0.
                        int favindex = command - (int)DGMCommand.s1favpapper;
                        if (favindex < this.Config.DeskConfigs.Length) this.Config.SetFavorite(this.Config.DeskConfigs[favindex].CurrentPapper);
                        break;
                    default:
                        break;
                } 

            } catch
            {

            }
            // Runs after the switch even when a handler threw, since the catch above swallows the
            // error.
            base.OnCustomCommand(command);
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void TmDGManager_Tick(object sender, EventArgs e)
        {
            try
            {
                // Only the first due screen is taken. Math.Abs makes a LastSetTime in the future
                // count too. Example: IntervalTime 30 and a last change 31 minutes ago gives 31 >
                // 30, so that screen changes.
                DesktopConfig dc = this.Config.DeskConfigs.FirstOrDefault(x => x.Enabled && Math.Abs((DateTime.Now - x.LastSetTime).TotalMinutes) > x.IntervalTime);
                if (dc != null) this.SetToNextPapper(dc);
                // Saves on every tick, whether or not a screen changed.
                this.Config.SaveTo(this.cfgpath);
            } catch
            {

            }
        }

        private void SetToNextPapper(DesktopConfig cfg) { 
            // An empty list is scanned even in network mode, so the local fallback is ready if the
            // download fails.
            if (cfg.Pappers.Count < 1) this.UpdatePappers(cfg);
            if (cfg.UseNetPapper) {
                // A download wins when it succeeds. Null falls back to a local pick, and if that
                // is null too, the wallpaper and LastSetTime stay as they were, so the screen is
                // due again on the next tick.
                string netpapper = this.DownloadPapper(cfg);
                if (netpapper != null)
                {
                    this.SetNewPapper(cfg, netpapper);
                    return;
                } 
            }
            string localpapper = this.GetNextPapper(cfg);
            if (localpapper != null) this.SetNewPapper(cfg, localpapper);
        }

        private void SetNewPapper(DesktopConfig cfg, string nph) {  
            // The per-screen setter gets the screen code, or an empty string when it is null; when
            // it reports failure, SystemParametersInfo is called instead and its result is not
            // checked.
            if (!DesktopWallpaperCom.SetDesktopWallpaper(nph, cfg.ScreenCode ?? string.Empty))
                User32.SystemParametersInfo(0x14, 0, nph, 2);
            cfg.LastSetTime = DateTime.Now;
            cfg.CurrentPapper = nph;
        }

        private string GetNextPapper(DesktopConfig cfg)
        {
            if (cfg.Pappers.Count < 1) return null;
            // RngGenerator 4 bytes random number
            var data = new byte[4];
            // A fresh cryptographic seed per call starts Random anew each time; Next(Count) yields
            // an index from 0 to Count - 1.
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider()) rng.GetBytes(data);
            string newpapp = cfg.Pappers.ElementAt(new Random(BitConverter.ToInt32(data, 0)).Next(cfg.Pappers.Count));
            if (!System.IO.File.Exists(newpapp))
            {
                // Each removal shrinks the list, so repeated misses end at null once it is empty.
                cfg.Pappers.Remove(newpapp);
                return this.GetNextPapper(cfg);
            }
            // Allowed deviation of 35% each way. Example: MinWidth 1920 accepts widths 1248 to
            // 2592, and MinHight 1080 accepts heights 702 to 1458.
            float offer = 0.35f;
            Image img;
            try
            {
                img = Image.FromFile(newpapp);
            }
            catch (OutOfMemoryException)
            {
                // Not a picture that GDI+ can read: skipped like a rejected one.
                cfg.Pappers.Remove(newpapp);
                return this.GetNextPapper(cfg);
            }
            using (img) {
                // cx is the target aspect ratio and px the image's; Max keeps a zero MinHight from
                // dividing by zero.
                float cx = cfg.MinWidth / (float)Math.Max(cfg.MinHight, 1);
                float px = img.Width / (float)img.Height;
                // Both ratios must lie on the same side of 1, so a ratio of exactly 1 fails, and
                // they must be within 0.65 to 1.35 of each other. Example: a 1920x1080 target and
                // a 2560x1440 image both give 1.78, a quotient of 1.0, and the size checks pass
                // too.
                bool bsame = ((cx < 1 && px < 1) || (cx > 1 && px > 1)) && ((cx / px) < 1.35) && (cx / px) > 0.65;
                if (!(img.Width <= cfg.MinWidth + cfg.MinWidth * offer && 
                    img.Width >= cfg.MinWidth - cfg.MinWidth * offer && 
                    img.Height <= cfg.MinHight + cfg.MinHight * offer && 
                    img.Height >= cfg.MinHight - cfg.MinHight * offer && bsame))
                {
                    // Rejected images are skipped until the next rescan, and let go before the
                    // next pick.
                    cfg.Pappers.Remove(newpapp);
                    img.Dispose();
                    return this.GetNextPapper(cfg);
                }
            }
            // The current picture is kept only when it is the sole entry; otherwise another random
            // pick is made without removing it.
            if (cfg.CurrentPapper == newpapp && cfg.Pappers.Count > 1)
            {
                return this.GetNextPapper(cfg);
            }
            else
            {
                return newpapp;
            }
        }

        private string DownloadPapper(DesktopConfig cfg) {
            // Without a download folder, network mode is skipped.
            if (string.IsNullOrWhiteSpace(cfg.LocalTempImagePath)) return null;
            try
            {
                using (System.Net.WebClient web = new System.Net.WebClient())
                {
                    web.Encoding = Encoding.UTF8;
                    // FileTool supplies a .jpg name under LocalTempImagePath; UseIpv6 chooses
                    // between two hosts, and the query carries the level's enum name and the
                    // target size. Any error returns null, so the caller falls back to local
                    // pictures.
                    string imagepaph = FileTool.GetADateFileNameFromPath(cfg.LocalTempImagePath, ".jpg");
                    string host = cfg.UseIpv6 ? "files.wallpaper.example:8888" : "store.wallpaper.example";
                    web.DownloadFile($"https://{host}/Resouse/RandomPicture/?sl={cfg.PapperLevel}&w={cfg.MinWidth}&h={cfg.MinHight}", imagepaph);
                    return imagepaph;
                }
            } catch
            {
                return null;
            }
        }

        private void UpdatePappers(DesktopConfig cfg) {
            // Clearing first makes this a full rescan. Blank or missing folders are skipped,
            // subfolders are searched, and the extension match against PictureExtensions is
            // case-sensitive, so .JPG files are left out.
            cfg.Pappers.Clear();
            foreach (string dpath in cfg.DirPaths)
            {
                if (!string.IsNullOrWhiteSpace(dpath) && System.IO.Directory.Exists(dpath))
                {
                    string[] files = System.IO.Directory.GetFiles(dpath, "*", System.IO.SearchOption.AllDirectories);
                    cfg.Pappers.AddRange(files.Where(x => DGMConfig.PictureExtensions.Contains(System.IO.Path.GetExtension(x))).ToArray());
                }
            }
        }
    }
}
