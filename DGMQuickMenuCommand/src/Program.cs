/*
 * Finds the running wallpaper server, exits silently if none is found, then runs at most one
 * wallpaper action chosen from the command-line arguments and disposes the controller.
 * Whole-screen keywords are checked first, then per-desktop forms such as s2nextpaper, in a fixed
 * order, so the first kind present wins.
 */
using DGMController;
using System.Linq;
using System.Text.RegularExpressions;
using ZalnoLia;

namespace DGMQuickMenuCommand
{
    class Program
    {
        static void Main(string[] args)
        {
            DGMSController controller = DGMSController.FindServer();
            if (controller == null)
            {
                // No server means nothing to control, so no action runs.
                return; 
            }

            // 切换下一张壁纸
            if (args.Any(x => x == "nextpaper"))
            {
                controller.SwitchToNextPaper();
            }
            // 删除当前壁纸
            else if (args.Any(x => x == "deletepaper"))
            {
                controller.DeletePaper();
            }
            // 收藏当前壁纸
            else if (args.Any(x => x == "favoritepapper"))
            {
                controller.SetFavorite();
            }
            // 切换第n个桌面的壁纸
            else
            {
                // The pattern is unanchored, so any argument containing it matches; the first such
                // argument is used.
                string symbol = args.FirstOrDefault(x => Regex.IsMatch(x, @"s\dnextpaper"));
                if (symbol != null)
                {
                    // Converts the digit to a zero-based desktop index: for s2nextpaper, '2' minus
                    // '1' gives 1.
                    int index = symbol.First(x => x.IsNumber()) - '1';
                    controller.SwitchToNextPaper(index);
                }
                // 删除第n个桌面的壁纸
                else
                {
                    symbol = args.FirstOrDefault(x => Regex.IsMatch(x, @"s\ddeletepaper"));
                    if (symbol != null)
                    {
                        int index = symbol.First(x => x.IsNumber()) - '1';
                        controller.DeletePaper(index);
                    }
                    // 收藏第n个桌面的壁纸
                    else
                    {
                        symbol = args.FirstOrDefault(x => Regex.IsMatch(x, @"s\dfavpapper"));
                        if (symbol != null)
                        {
                            int index = symbol.First(x => x.IsNumber()) - '1';
                            controller.SetFavorite(index);
                        }
                    }
                }
            }

            // Reached whether or not any argument matched.
            controller.Dispose();
        }
    }
}
