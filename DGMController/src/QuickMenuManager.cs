/*
 * Adds, removes and detects entries in the Explorer desktop and folder background context menu,
 * which are stored as subkeys of HKEY_CLASSES_ROOT\Directory\Background\shell. GetPaperMenus sets
 * one public flag per known entry by checking which subkey names exist. The Set methods either
 * create an entry whose command runs a program from the application's base directory, or tear an
 * entry down. CreateRightMenu and DelRightMenu write and clear the same layout: the menu text as
 * the default value, an icon value and a command subkey.
 */
using Microsoft.Win32;

using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace DGMController
{
    internal class QuickMenuManager
    {
        public bool openpaperui;

        public bool nextpaper;

        public bool deletepaper;

        public bool favoritepapper;

        public bool snextpaper;

        public bool sdeletepaper;

        public bool sfavoritepapper;

        /// <summary>
        /// There is no exception handling here: a missing key or an access failure propagates to
        /// the caller.
        /// </summary>
        public void GetPaperMenus()
        {
            using RegistryKey classRoot = Registry.ClassesRoot.OpenSubKey("Directory");

            using RegistryKey dKey = classRoot.OpenSubKey("Background");

            using RegistryKey bsKey = dKey.OpenSubKey("shell");

            string[] names = bsKey.GetSubKeyNames();

            openpaperui = names.Any(x => x == "openpaperui");
            nextpaper = names.Any(x => x == "nextpaper");
            deletepaper = names.Any(x => x == "deletepaper");
            favoritepapper = names.Any(x => x == "favoritepapper");

            // The patterns are unanchored, so any name containing s, one digit and the suffix sets
            // the flag. A single screen entry is enough to set it.
            snextpaper = names.Any(x => Regex.IsMatch(x, @"s\dnextpaper"));
            sdeletepaper = names.Any(x => Regex.IsMatch(x, @"s\ddeletepaper"));
            sfavoritepapper = names.Any(x => Regex.IsMatch(x, @"s\dfavpapper"));
        }

        public bool SetOpenPaperUi(bool add, string qk = "M")
        {
            try
            {
                using RegistryKey classRoot = Registry.ClassesRoot.OpenSubKey("Directory");

                using RegistryKey dKey = classRoot.OpenSubKey("Background");

                using RegistryKey bsKey = dKey.OpenSubKey("shell", true);

                // Adding an entry that already exists succeeds without changes, so its existing
                // text and shortcut are not updated.
                if (add && bsKey.GetSubKeyNames().Any(x => x == "openpaperui"))
                {
                    return true;
                }

                if (!add)
                {
                    // Values and the command subkey are cleared first because DeleteSubKey fails
                    // on a key that still has subkeys. If the entry is absent, plKey is null, the
                    // call throws and the method returns false.
                    using (RegistryKey plKey = bsKey.OpenSubKey("openpaperui", true))
                    {
                        DelRightMenu(plKey);
                    }

                    bsKey.DeleteSubKey("openpaperui");

                    return true;
                }

                // With the default qk, the text ends in (&M), which makes M the keyboard
                // accelerator.
                CreateRightMenu(bsKey, "openpaperui", "壁纸切换设置(&" + qk + ")", AppDomain.CurrentDomain.BaseDirectory + "\\DGMController.exe", "");

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SetMenuCommand(bool add, string command, string name, string qk = "N")
        {
            try
            {
                using RegistryKey classRoot = Registry.ClassesRoot.OpenSubKey("Directory");

                using RegistryKey dKey = classRoot.OpenSubKey("Background");

                using RegistryKey bsKey = dKey.OpenSubKey("shell", true);

                if (add && bsKey.GetSubKeyNames().Any(x => x == command))
                {
                    return true;
                }

                if (!add)
                {
                    using (RegistryKey plKey = bsKey.OpenSubKey(command, true))
                    {
                        DelRightMenu(plKey);
                    }

                    bsKey.DeleteSubKey(command);

                    return true;
                }

                // For example, command "nextpaper", name "Next" and qk "N" give the menu text
                // "Next(&N)" and run DGMQuickMenuCommand.exe with nextpaper as its argument.
                CreateRightMenu(bsKey, command, name + "(&" + qk + ")", AppDomain.CurrentDomain.BaseDirectory + "DGMQuickMenuCommand.exe", command ?? "");

                return true;
            }
            catch
            {
                return false;
            }
        }

        public void CreateRightMenu(RegistryKey rk, string name, string menustr, string exepath, string param)
        {
            using RegistryKey curMeunuKey = rk.CreateSubKey(name);

            // The empty value name is the key's default value, which the shell shows as the menu
            // text.
            curMeunuKey.SetValue("", menustr);

            curMeunuKey.SetValue("icon", exepath);

            using RegistryKey commandKey = curMeunuKey.CreateSubKey("command", true);

            // The executable path is quoted and param follows it unquoted.
            commandKey.SetValue("", "\"" + exepath + "\" " + param);
        }

        public void DelRightMenu(RegistryKey rk)
        {
            using (RegistryKey command = rk.OpenSubKey("command", true))
            {
                command.DeleteValue("");
            }

            rk.DeleteSubKey("command");

            rk.DeleteValue("icon");

            rk.DeleteValue("");
        }
    }
}
