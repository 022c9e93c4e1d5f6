/*
 * Wraps a Windows service controller for the wallpaper service. FindServer looks the service up
 * and returns either an instance or null. Each instance method refreshes or commands that one
 * service and reports a failure as false instead of throwing. Per-screen commands are sent as
 * custom command codes offset from a first-screen code. Static helpers install, uninstall, start
 * or stop the service by running an external program and passing each output line to a callback
 * the caller supplies. Dispose releases the held controller, so the instance should not be used
 * afterwards.
 */
using DGMServer;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace DGMController
{
    public class DGMSController : IDisposable
    {
        /// <summary>
        /// FindServer compares this against both the service name and the display name, and the
        /// obsolete helpers pass it to net start/stop.
        /// </summary>
        private static readonly string ServiceName = "DGM壁纸切换服务";

        private readonly ServiceController DGMSService;

        private DGMSController(ServiceController service)
        {
            this.DGMSService = service;
        }

        /// <summary>
        /// Refresh is called before reading Status because ServiceController caches the status.
        /// StartPending counts as running, so a service that was just started is not reported as
        /// stopped.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                this.DGMSService.Refresh();
                return this.DGMSService.Status == ServiceControllerStatus.Running || this.DGMSService.Status == ServiceControllerStatus.StartPending;
            }
        }

        public bool Start()
        {
            try
            {
                this.DGMSService.Refresh();
                // Any state other than Stopped, such as running, start pending or paused, is
                // treated as success without sending a start request.
                if (this.DGMSService.Status != ServiceControllerStatus.Stopped)
                {
                    return true;
                }

                // The service receives a single start argument: the path of def.config under the
                // application's base directory.
                this.DGMSService.Start(new string[] { AppDomain.CurrentDomain.BaseDirectory + "\\def.config" });

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Stop()
        {
            try
            {
                this.DGMSService.Refresh();
                // A service that is already stopped or stopping counts as success.
                if (this.DGMSService.Status == ServiceControllerStatus.Stopped || this.DGMSService.Status == ServiceControllerStatus.StopPending)
                {
                    return true;
                }

                // The method returns once the request is accepted and does not wait for the
                // Stopped state.
                this.DGMSService.Stop();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 默认切换到下张壁纸
        /// </summary>
        public bool SwitchToNextPaper()
        {
            try
            {
                // Sends a custom command code to the service. True means the request was
                // delivered, not that the wallpaper actually changed.
                this.DGMSService.ExecuteCommand((int)DGMCommand.nextpaper);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 切换指定屏幕到下张壁纸
        /// </summary>
        public bool SwitchToNextPaper(int screen)
        {
            try
            {
                // The screen index is reduced modulo 9 and added to the first-screen code. Screen
                // 0 sends s1nextpaper and screen 10 sends s1nextpaper + 1. C#'s % keeps the sign,
                // so screen -1 gives an offset of -1.
                this.DGMSService.ExecuteCommand((int)DGMCommand.s1nextpaper + (screen % 9));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 默认删除当前显示
        /// </summary>
        public bool DeletePaper()
        {
            try
            {
                this.DGMSService.ExecuteCommand((int)DGMCommand.deletepaper);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 删除指定屏幕当前显示
        /// </summary>
        public bool DeletePaper(int screen)
        {
            try
            {
                // Uses the same modulo-9 screen offset as the per-screen SwitchToNextPaper,
                // counted from s1deletepaper.
                this.DGMSService.ExecuteCommand((int)DGMCommand.s1deletepaper + (screen % 9));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 默认收藏当前显示
        /// </summary>
        public bool SetFavorite()
        {
            try
            {
                this.DGMSService.ExecuteCommand((int)DGMCommand.favoritepapper);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 收藏指定屏幕当前显示
        /// </summary>
        public bool SetFavorite(int screen)
        {
            try
            {
                // Uses the same modulo-9 screen offset, counted from s1favpapper.
                this.DGMSService.ExecuteCommand((int)DGMCommand.s1favpapper + (screen % 9));

                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ReloadConfig()
        {
            try
            {
                this.DGMSService.ExecuteCommand((int)DGMCommand.reloadconfig);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 立即同步最新配置
        /// </summary>
        public bool SyncConfig()
        {
            try
            {
                this.DGMSService.ExecuteCommand((int)DGMCommand.syncconfig);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 立即更新在线壁纸库
        /// </summary>
        public bool UpdatePaperList()
        {
            try
            {
                this.DGMSService.ExecuteCommand((int)DGMCommand.updatelist);

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static DGMSController FindServer()
        {
            // A service that is not installed yields null rather than an exception, so callers
            // must check the result.
            ServiceController service = ServiceController.GetServices().FirstOrDefault(x => x.ServiceName == DGMSController.ServiceName || x.DisplayName == DGMSController.ServiceName);

            return service == null ? null : new DGMSController(service);
        }

        public static void InstallServer(Action<string> message)
        {
            string installUtilPath = AppDomain.CurrentDomain.BaseDirectory + "\\InstallUtil.exe";

            // The executable path is quoted so that a base directory containing spaces stays a
            // single argument.
            string param = "\"" + AppDomain.CurrentDomain.BaseDirectory + "\\DGMServer.exe\"";

            DGMSController.RunProcess(installUtilPath, param, message);
        }

        public static void UnInstallServer(Action<string> message)
        {
            string installUtilPath = AppDomain.CurrentDomain.BaseDirectory + "\\InstallUtil.exe";

            // -u makes InstallUtil uninstall the same assembly that InstallServer installs.
            string param = "-u \"" + AppDomain.CurrentDomain.BaseDirectory + "\\DGMServer.exe\"";

            DGMSController.RunProcess(installUtilPath, param, message);
        }

        [Obsolete]
        public static void StartServer(Action<string> message)
        {
            // Runs through cmd /c so that net executes and the shell exits when it finishes. The
            // service name is appended without quotes.
            DGMSController.RunProcess("cmd.exe", "/c net start " + DGMSController.ServiceName, message);
        }

        [Obsolete]
        public static void StopServer(Action<string> message)
        {
            DGMSController.RunProcess("cmd.exe", "/c net stop " + DGMSController.ServiceName, message);
        }

        // 启动进程执行指定命令或脚本，并等待其结束
        private static void RunProcess(string exe, string arg, Action<string> message)
        {
            using Process p = new Process();
            //启动进程
            p.StartInfo.FileName = exe; //脚本或命令执行路径
            p.StartInfo.Arguments = arg; //参数 语法：CMD.exe [/C | /K] [string] /C 指定子流程执行完成后马上退出；/K 指定执行而不退出
            p.StartInfo.UseShellExecute = false; //不启用shell启动进程
            p.StartInfo.CreateNoWindow = true; // 不显示程序窗口
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true; //获取窗口的输出信息
            p.StartInfo.RedirectStandardError = true; //重定向标准错误输出   
            // Output and error lines arrive on background threads, so the callback must marshal to
            // the UI thread itself. At the end of each stream the handler fires once more with a
            // null Data value.
            p.ErrorDataReceived += (sender, e) => message.Invoke(e.Data);
            p.OutputDataReceived += (sender, e) => message.Invoke(e.Data);
            _ = p.Start();
            // Asynchronous reading can only begin after Start. Draining both streams keeps the
            // child process from blocking on a full pipe.
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // The parameterless WaitForExit also waits for the asynchronous output handlers to
            // finish, so every line reaches message before the method returns.
            p.WaitForExit();
            p.Close();
        }

        public void Dispose()
        {
            this.DGMSService.Close();

            this.DGMSService.Dispose();
        }
    }
}
