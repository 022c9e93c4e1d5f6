/*
 * Declares a three-level file-logging severity enum and a plain struct of browser, model, platform
 * and crawler fields.
 */
namespace ZalnoLia
{
    public enum FileLoggerEventLevel
    {
        message = 1,
        warning = 2,
        error = 3,
    }

    public struct GarririxBrowser
    {
        public string BrowserType;
        public string MobileModel;
        public string Platform;
        public bool isSpider;
        public string RobotName;
    }
}
