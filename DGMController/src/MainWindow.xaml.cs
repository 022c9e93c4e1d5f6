/*
 * Edits a wallpaper-switching configuration stored as def.config beside the executable, and drives
 * a background service through DGMSController. Window_Loaded and the refresh button call
 * LoadConfig, LoadQuicMenu and then LoadController in that order. LoadConfig rebuilds the monitor
 * tabs and the favourites list from Config. LoadController replaces Controller and sets the
 * install and start buttons from what it finds. Button handlers save Config before asking the
 * service to reload and then refresh the window. Install and uninstall run on a worker task while
 * a modal message window lists their progress.
 */
using DGMServer;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WindowsAPI;

namespace DGMController
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null whenever LoadController finds no service; replaced after disposal on each
        /// LoadController, so handlers must null-check it.
        /// </summary>
        private DGMSController Controller;
        /// <summary>
        /// Assigned only by LoadConfig; handlers change it in place and write it back to
        /// DefConfigPath, and the checkbox handlers treat null as not yet loaded.
        /// </summary>
        private DGMConfig Config;

        /// <summary>
        /// Single file read and written by every load and save in this window.
        /// </summary>
        private string DefConfigPath => AppDomain.CurrentDomain.BaseDirectory + "\\def.config";

        private readonly QuickMenuManager MenuManager = new QuickMenuManager();

        public MainWindow()
        {
            InitializeComponent();
            // WPF refuses to set ItemsSource while Items still holds entries, so any items
            // declared in XAML are cleared before LoadConfig binds the list.
            this.LbFavs.Items.Clear();
        }

        private void LoadConfig()
        {
            this.Config = DGMConfig.LoadFrom(this.DefConfigPath);
            // When no desk entry is enabled, as with a new or empty file, the current monitor IDs
            // are written into Config and saved before any tabs are built.
            if (Config.DeskConfigs.Count(x => x.Enabled) < 1)
            {
                var screens = DesktopWallpaperCom.GetDeskMonitorIds();
                this.Config.SetScreenCodes(screens);
                this.Config.SaveTo(this.DefConfigPath);
            }

            // Binds a copy of the favourites so the list redraws when items are removed.
            // BDelFav_Click removes a path from both and saves Config.
            this.LbFavs.ItemsSource =
                this.Config.FavoritePappers == null ?
                new System.ComponentModel.BindingList<string>() :
                new System.ComponentModel.BindingList<string>(this.Config.FavoritePappers.ToList());

            // Clearing and re-adding the base tab first stops repeated loads from stacking monitor
            // tabs; monitor tabs follow in DeskConfigs order and are labelled from 0, so three
            // entries give "显示器 0" to "显示器 2".
            this.TcConfigs.Items.Clear();
            this.TcConfigs.Items.Add(this.TiBaseConfig);
            var n = 0;
            foreach (var item in this.Config.DeskConfigs)
            {
                // Each load creates new controls and subscribes their events, so the handlers are
                // attached once per control.
                var uc = new UcScreenConfig();
                uc.DeletePaperFile += Dc_DeletePaperFile;
                uc.FavPaperFile += Dc_FavPaperFile;
                this.TcConfigs.Items.Add(new TabItem() { Header = $"显示器 {n++}", Content = uc });
                uc.ShowConfig(item);
            }
        }


        /// <summary>
        /// Finds cfg's index in DeskConfigs by ScreenCode; with no match the index ends at the
        /// count, so three entries with no match give 3. A running service is asked to favourite by
        /// index; otherwise the path is added to Config directly and saved.
        /// </summary>
        private void Dc_FavPaperFile(object sender, DesktopConfig cfg)
        {
            var i = 0;
            foreach (var x in this.Config.DeskConfigs)
            {
                if (x.ScreenCode == cfg.ScreenCode)
                {
                    break;
                }
                i++;
            }
            if (this.Controller?.IsRunning ?? false)
            {
                this.Controller?.SetFavorite(i);
            }
            else
            {
                this.Config.SetFavorite(cfg.CurrentPapper);
                this.Config.SaveTo(this.DefConfigPath);
            }
        }

        /// <summary>
        /// Uses the same ScreenCode index search, then asks the service to move that desktop to its
        /// next paper before the current file goes to the recycle bin; with no service only the
        /// file move happens.
        /// </summary>
        private void Dc_DeletePaperFile(object sender, DesktopConfig cfg)
        {
            var i = 0;
            foreach (var x in this.Config.DeskConfigs)
            {
                if (x.ScreenCode == cfg.ScreenCode)
                {
                    break;
                }
                i++;
            }
            this.Controller?.SwitchToNextPaper(i);
            // Skips the move when the path no longer names a file.
            if (System.IO.File.Exists(cfg.CurrentPapper))
            {
                Shell32.MoveFilesToRecycle(new string[] { cfg.CurrentPapper });
            }
        }

        /// <summary>
        /// Returns true when a service is found. Install and uninstall are always opposite, start
        /// is enabled only when installed, and CbRuning shows IsRunning as read at this moment.
        /// </summary>
        private bool LoadController()
        {
            // Disposes the previous controller first, so only the one just found stays live.
            this.Controller?.Dispose();
            this.Controller = DGMSController.FindServer();
            if (this.Controller == null)
            {
                this.BStart.IsEnabled = false;
                this.CbInstalled.IsChecked = false;
                this.CbRuning.IsChecked = false;
                this.BInstall.IsEnabled = true;
                this.BUninstall.IsEnabled = false;
                return false;
            }
            else
            {
                this.BStart.IsEnabled = true;
                this.CbInstalled.IsChecked = true;
                this.CbRuning.IsChecked = this.Controller.IsRunning;
                this.BInstall.IsEnabled = false;
                this.BUninstall.IsEnabled = true;
                return true;
            }
        }

        /// <summary>
        /// Reads the current menu state once, then mirrors each flag into its checkbox.
        /// </summary>
        private void LoadQuicMenu()
        {
            this.MenuManager.GetPaperMenus();
            this.CbQuickMenu.IsChecked = this.MenuManager.openpaperui;
            this.CbAllNext.IsChecked = this.MenuManager.nextpaper;
            this.CbAllFav.IsChecked = this.MenuManager.favoritepapper;
            this.CbAllDel.IsChecked = this.MenuManager.deletepaper;
            this.CbPerNext.IsChecked = this.MenuManager.snextpaper;
            this.CbPerFav.IsChecked = this.MenuManager.sfavoritepapper;
            this.CbPerDel.IsChecked = this.MenuManager.sdeletepaper;
        }

        /// <summary>
        /// True only when the process token is in the built-in Administrators role; under UAC an
        /// unelevated administrator gets false.
        /// </summary>
        private bool IsAdmin()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private void BReflashConfig_Click(object sender, RoutedEventArgs e)
        {
            this.LoadConfig();
            this.LoadQuicMenu();
            this.LoadController();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.LoadConfig();
            this.LoadQuicMenu();
            if (!this.LoadController())
            {
                // The install offer appears only when LoadController found no service.
                if (System.Windows.MessageBox.Show(this, "自动切换壁纸服务未安装，是否安装？", "提示", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    WdListMessage msg = new WdListMessage("安装服务中")
                    {
                        Owner = this
                    };
                    // Installation runs on a thread-pool task and sends each progress line to the
                    // message window, while ShowDialog blocks this handler until that window
                    // closes; LoadController then checks whether the service now exists.
                    Task.Run(() =>
                    {
                        DGMSController.InstallServer(s => msg.ListMessageOnBack(s));
                    });
                    msg.ShowDialog();
                    this.LoadController();
                }
            }
            // The warning comes after any install prompt and appears on every load without
            // elevation.
            if (!this.IsAdmin())
            {
                System.Windows.MessageBox.Show(this, "非管理员身份状态下无法安装和卸载服务，如果想要安装和卸载服务请使用管理员身份打开软件。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Toggles the service: stops it when running, starts it otherwise. LoadController runs
        /// even after a failure, so the buttons show the real state.
        /// </summary>
        private void BStart_Click(object sender, RoutedEventArgs e)
        {
            if (this.Controller == null)
            {
                return;
            }
            else if (!this.Controller.IsRunning)
            {
                if (!this.Controller.Start())
                {
                    System.Windows.MessageBox.Show(this, "无法启动服务。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                if (!this.Controller.Stop())
                {
                    System.Windows.MessageBox.Show(this, "无法停止服务。", "提示", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            this.LoadController();
        }

        private void BInstall_Click(object sender, RoutedEventArgs e)
        {
            WdListMessage msg = new WdListMessage("安装服务中")
            {
                Owner = this
            };
            Task.Run(() =>
            {
                DGMSController.InstallServer(s => msg.ListMessageOnBack(s));
            });
            msg.ShowDialog();
            this.LoadController();
        }

        private void BUninstall_Click(object sender, RoutedEventArgs e)
        {
            WdListMessage msg = new WdListMessage("卸载服务中")
            {
                Owner = this
            };
            Task.Run(() =>
            {
                DGMSController.UnInstallServer(s => msg.ListMessageOnBack(s));
            });
            msg.ShowDialog();
            this.LoadController();
        }

        /// <summary>
        /// Saves the newly found monitor IDs, rebuilds the tabs, tells the service to reload the
        /// saved file, and then reports the count of DeskConfigs after the reload.
        /// </summary>
        private void BFindDesk_Click(object sender, RoutedEventArgs e)
        {
            var screens = DesktopWallpaperCom.GetDeskMonitorIds();
            this.Config.SetScreenCodes(screens);
            this.Config.SaveTo(this.DefConfigPath);
            this.LoadConfig();
            Controller?.ReloadConfig();
            this.LoadController();
            System.Windows.MessageBox.Show(this, $"发现{this.Config.DeskConfigs.Length}个显示器。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Saving first matters: ReloadConfig then reads the window's edits from the file, and
        /// LoadConfig rebuilds the tabs from the same saved state.
        /// </summary>
        private void BAsyncConfig_Click(object sender, RoutedEventArgs e)
        {
            this.Config.SaveTo(this.DefConfigPath);
            this.Controller?.ReloadConfig();
            this.LoadConfig();
            this.LoadController();
        }

        private void BCopyFav_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the list is unbound or empty.
            if (!(this.LbFavs.ItemsSource is System.ComponentModel.BindingList<string> src) || src.Count < 1)
            {
                return;
            }
            var strs = new StringCollection();
            strs.AddRange(src.ToArray());
            // The paths go onto the clipboard as a file drop list, so they paste as files rather
            // than text.
            System.Windows.Clipboard.SetFileDropList(strs);
        }

        private void BDelFav_Click(object sender, RoutedEventArgs e)
        {
            // Each delete button carries its favourite's path in Tag; any other sender or Tag is
            // ignored.
            if (!(sender is Button bt) || !(bt.Tag is string str))
            {
                return;
            }

            if (this.LbFavs.ItemsSource is System.ComponentModel.BindingList<string> src)
            {
                src.Remove(str);
                // The path leaves the config's own favourites, which may hold more than the bound
                // copy, such as one added while the service was stopped.
                this.Config.FavoritePappers = this.Config.FavoritePappers.Where(x => x != str).ToArray();
                this.Config.SaveTo(this.DefConfigPath);
            }
        }

        private void CbQuickMenu_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Config == null)
            {
                return;
            }
            // IsChecked == true maps an indeterminate null state to false.
            this.MenuManager.SetOpenPaperUi(this.CbQuickMenu.IsChecked == true, "M");
        }

        private void CbAllNext_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Config == null)
            {
                return;
            }
            // The command string matches the nextpaper flag that LoadQuicMenu reads back into this
            // box.
            this.MenuManager.SetMenuCommand(this.CbAllNext.IsChecked == true, "nextpaper", "切换下一个", "N");
        }

        private void CbAllFav_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Config == null)
            {
                return;
            }
            this.MenuManager.SetMenuCommand(this.CbAllFav.IsChecked == true, "favoritepapper", "收藏当前壁纸", "Q");
        }

        private void CbPerNext_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Config == null)
            {
                return;
            }
            // Adds one entry per DeskConfigs item, so with no desk entries nothing changes.
            for (var i = 0; i < this.Config.DeskConfigs.Length; i++)
            {
                // This relies on the DGMCommand members from s1nextpaper onward being consecutive,
                // so that adding i gives the command for desktop i. Entries are numbered from 1
                // and keyed by digit: desktop index 2 gets "桌面3切换下一张" with key "3".
                this.MenuManager.SetMenuCommand(this.CbPerNext.IsChecked == true, Enum.GetName(typeof(DGMServer.DGMCommand), DGMServer.DGMCommand.s1nextpaper + i), $"桌面{i + 1}切换下一张", $"{i + 1}");
            }
        }

        private void CbAllDel_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Config == null)
            {
                return;
            }
            this.MenuManager.SetMenuCommand(this.CbAllDel.IsChecked == true, "deletepaper", "删除壁纸文件", "T");
        }

        private void CbPerFav_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Config == null)
            {
                return;
            }
            for (var i = 0; i < this.Config.DeskConfigs.Length; i++)
            {
                // The key letter is 'A' + i, so desktop index 2 gets "C". This relies
                // on the s1favpapper members being consecutive.
                this.MenuManager.SetMenuCommand(this.CbPerFav.IsChecked == true, Enum.GetName(typeof(DGMServer.DGMCommand), DGMServer.DGMCommand.s1favpapper + i), $"收藏桌面{i + 1}的壁纸", $"{(char)('A' + i)}");
            }
        }

        private void CbPerDel_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Config == null)
            {
                return;
            }
            for (var i = 0; i < this.Config.DeskConfigs.Length; i++)
            {
                // The key letter counts down from 'Z', so desktop index 2 gets "X". This relies on
                // the s1deletepaper members being consecutive.
                this.MenuManager.SetMenuCommand(this.CbPerDel.IsChecked == true, Enum.GetName(typeof(DGMServer.DGMCommand), DGMServer.DGMCommand.s1deletepaper + i), $"删除桌面{i + 1}的壁纸", $"{(char)('Z' - i)}");
            }
        }

        /// <summary>
        /// Sets the same flag on every desk entry, then saves the file.
        /// </summary>
        private void CbUseNetImage_Checked(object sender, RoutedEventArgs e)
        {
            if (this.Config == null)
            {
                return;
            }
            foreach (var item in this.Config.DeskConfigs)
            {
                item.UseNetPapper = this.CbUseNetImage.IsChecked == true;
            }
            this.Config.SaveTo(this.DefConfigPath);
        }

    }
}
