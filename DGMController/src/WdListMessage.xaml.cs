/*
 * A titled window that collects appended text lines, which any thread can supply.
 */
using System;

using System.Windows;

namespace DGMController
{
    /// <summary>
    /// WdListMessage.xaml 的交互逻辑
    /// </summary>
    public partial class WdListMessage : Window
    {
        public WdListMessage(string title = "")
        {
            this.InitializeComponent();

            this.Title = title;
        }

        public void ListMessageOnBack(string message)
        {
            // Dispatcher.Invoke runs the append on the UI thread and blocks the calling thread
            // until it is done.
            _ = this.Dispatcher.Invoke(() => this.TbContent.Text += (message + Environment.NewLine));
        }
    }
}
