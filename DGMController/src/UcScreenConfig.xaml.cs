/*
 * Edits one DesktopConfig in place. ShowConfig stores the object and fills the controls, and each
 * control handler writes its change straight back into that object, so the caller sees edits
 * without a save step. No handler acts until ShowConfig has been called. Folder paths live in a
 * bound list whose last item is kept as an empty placeholder row for adding a folder, and after
 * each change the non-blank items are copied to DirPaths. Deleting or favouriting the current
 * wallpaper is not done here but raised as an event carrying the config.
 */
using DGMServer;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DGMController
{
    /// <summary>
    /// UcScreenConfig.xaml 的交互逻辑
    /// </summary>
    public partial class UcScreenConfig : UserControl
    {
        /// <summary>
        /// Raised with the current config. Subscribers perform the actual action, because this
        /// control does not touch files.
        /// </summary>
        public event EventHandler<DesktopConfig> DeletePaperFile;
        public event EventHandler<DesktopConfig> FavPaperFile;

        /// <summary>
        /// This is null until ShowConfig runs, and every handler checks it first.
        /// </summary>
        private DesktopConfig CurrentConfig;

        /// <summary>
        /// Backs LbPaths and is kept ending with an empty string, so the list always shows a row
        /// for adding a folder.
        /// </summary>
        private readonly BindingList<string> Items = new BindingList<string>();

        public UcScreenConfig()
        {
            this.InitializeComponent();

            // WPF refuses to set ItemsSource while Items holds entries, so any existing items are
            // cleared first.
            this.LbPaths.Items.Clear();

            this.LbPaths.ItemsSource = this.Items;

            this.Items.Add("");

            this.CbLevel.Items.Clear();

            // Offers every WebPapperLevel value; CbLevel_SelectionChanged unboxes the chosen item
            // back to the enum.
            this.CbLevel.ItemsSource = Enum.GetValues(typeof(WebPapperLevel));
        }

        public void ShowConfig(DesktopConfig cfg)
        {
            // The config is assigned before the controls are filled, so any change events raised
            // by the assignments below write the same values back into cfg instead of being
            // ignored.
            this.CurrentConfig = cfg;

            this.CbEnabled.IsChecked = cfg.Enabled;

            this.TbInterval.Text = $"{cfg.IntervalTime}";

            this.TbLastTime.Text = $"{cfg.LastSetTime}";

            this.TbCurrentPaper.Text = cfg.CurrentPapper;

            this.TbScreenCode.Text = cfg.ScreenCode;

            this.TbMinWidth.Text = $"{cfg.MinWidth}";

            this.TbMinHight.Text = $"{cfg.MinHight}";

            this.CbUseNetImage.IsChecked = cfg.UseNetPapper;

            this.TbTempImagePath.Text = cfg.LocalTempImagePath;

            this.Items.Clear();

            // When DirPaths is null, only the placeholder row is shown.
            foreach (string p in cfg.DirPaths ?? Array.Empty<string>())
            {
                this.Items.Add(p);
            }

            this.Items.Add("");

            this.CbUseIpv6.IsChecked = cfg.UseIpv6;

            this.CbLevel.SelectedItem = cfg.PapperLevel;
        }

        private void TbInterval_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            // Empty, non-numeric or negative text fails to parse as uint, which leaves
            // IntervalTime unchanged.
            if (!string.IsNullOrWhiteSpace(this.TbInterval.Text) && uint.TryParse(this.TbInterval.Text, out uint i))
            {
                this.CurrentConfig.IntervalTime = i;
            }

            // The box is rewritten from the stored value, so rejected input is reverted; for
            // example, "abc" snaps back to the previous interval.
            this.TbInterval.Text = $"{this.CurrentConfig.IntervalTime}";
        }

        private void BSelPath_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button b))
            {
                return;
            }

            using System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = true
            };

            // The button's Tag holds the path being replaced. A blank Tag means the placeholder
            // row, so the chosen folder is added as a new path.
            string read = b.Tag as string;

            if (!string.IsNullOrWhiteSpace(read))
            {
                fb.SelectedPath = read;
            }

            if (fb.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(read))
            {
                // Remove drops only the first matching entry, and choosing a folder that is
                // already listed adds it a second time.
                this.Items.Remove(read);
            }

            // Inserting at Count - 1 keeps the placeholder last. For example, with ["a","b",""],
            // replacing "a" by "c" first removes "a" to give ["b",""], then inserts at index 1 to
            // give ["b","c",""].
            this.Items.Insert(this.Items.Count - 1, fb.SelectedPath);

            if (this.CurrentConfig != null)
            {
                // Blank entries, including the placeholder, are left out of the stored list.
                this.CurrentConfig.DirPaths = this.Items.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            }
        }

        private void BDelPath_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button b) || !(b.Tag is string read))
            {
                return;
            }

            // The placeholder row has nothing to delete.
            if (string.IsNullOrWhiteSpace(read))
            {
                return;
            }

            this.Items.Remove(read);

            // Ensures at least one row remains so that the add button stays reachable.
            if (this.Items.Count < 1)
            {
                this.Items.Add("");
            }

            if (this.CurrentConfig != null)
            {
                this.CurrentConfig.DirPaths = this.Items.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            }
        }

        private void CbEnabled_Checked(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            // IsChecked is nullable: only true enables the setting, and an indeterminate null
            // counts as false.
            this.CurrentConfig.Enabled = this.CbEnabled.IsChecked == true;
        }

        private void BDelPaper_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            this.DeletePaperFile?.Invoke(this, this.CurrentConfig);
        }

        private void BFavPaper_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            this.FavPaperFile?.Invoke(this, this.CurrentConfig);
        }

        private void TbMinWidth_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            // Uses the same parse-or-keep rule as the interval box: text that is not a valid uint
            // leaves MinWidth as it was, and the box is then reset to the stored value.
            if (!string.IsNullOrWhiteSpace(this.TbMinWidth.Text) && uint.TryParse(this.TbMinWidth.Text, out uint i))
            {
                this.CurrentConfig.MinWidth = i;
            }

            this.TbMinWidth.Text = $"{this.CurrentConfig.MinWidth}";
        }

        private void TbMinHight_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            if (!string.IsNullOrWhiteSpace(this.TbMinHight.Text) && uint.TryParse(this.TbMinHight.Text, out uint i))
            {
                this.CurrentConfig.MinHight = i;
            }

            this.TbMinHight.Text = $"{this.CurrentConfig.MinHight}";
        }

        private void CbUseNetImage_Checked(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            this.CurrentConfig.UseNetPapper = this.CbUseNetImage.IsChecked == true;
        }

        private void BSetTo8k_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            // Each preset writes width and height as a pair and then updates both text boxes to
            // match.
            this.CurrentConfig.MinWidth = 7680;
            this.CurrentConfig.MinHight = 4320;

            this.TbMinWidth.Text = $"{this.CurrentConfig.MinWidth}";
            this.TbMinHight.Text = $"{this.CurrentConfig.MinHight}";
        }

        private void BSetTo4k_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            this.CurrentConfig.MinWidth = 3840;
            this.CurrentConfig.MinHight = 2160;

            this.TbMinWidth.Text = $"{this.CurrentConfig.MinWidth}";
            this.TbMinHight.Text = $"{this.CurrentConfig.MinHight}";
        }

        private void BSetTo2k_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            this.CurrentConfig.MinWidth = 2560;
            this.CurrentConfig.MinHight = 1440;

            this.TbMinWidth.Text = $"{this.CurrentConfig.MinWidth}";
            this.TbMinHight.Text = $"{this.CurrentConfig.MinHight}";
        }

        private void BSetTo1080P_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            this.CurrentConfig.MinWidth = 1920;
            this.CurrentConfig.MinHight = 1080;

            this.TbMinWidth.Text = $"{this.CurrentConfig.MinWidth}";
            this.TbMinHight.Text = $"{this.CurrentConfig.MinHight}";
        }

        private void BSetTo760P_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            // This preset pairs a width of 1280 with a height of 760.
            this.CurrentConfig.MinWidth = 1280;
            this.CurrentConfig.MinHight = 760;

            this.TbMinWidth.Text = $"{this.CurrentConfig.MinWidth}";
            this.TbMinHight.Text = $"{this.CurrentConfig.MinHight}";
        }

        private void BSelTempImagePath_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            using System.Windows.Forms.FolderBrowserDialog fb = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = this.TbTempImagePath.Text,

                ShowNewFolderButton = true
            };

            // The dialog opens at the current path, and cancelling leaves the stored path
            // unchanged.
            if (fb.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            this.CurrentConfig.LocalTempImagePath = fb.SelectedPath;

            this.TbTempImagePath.Text = this.CurrentConfig.LocalTempImagePath;
        }

        private void CbUseIpv6_Checked(object sender, RoutedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            this.CurrentConfig.UseIpv6 = this.CbUseIpv6.IsChecked == true;
        }

        private void CbLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.CurrentConfig == null)
            {
                return;
            }

            // SelectedItem comes from the enum values bound in the constructor and is unboxed back
            // to WebPapperLevel.
            this.CurrentConfig.PapperLevel = (WebPapperLevel)this.CbLevel.SelectedItem;
        }
    }
}
