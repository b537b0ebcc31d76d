namespace Obvilix.Server.Common
{
    /// <summary>
    /// Settings of the web console: the web site it is installed in and its wake-up part.
    /// </summary>
    public class WebConsoleConfig : ServerConfigXmlBase
    {
        public WebConsoleConfig()
        {
            SiteName = "Default Web Site";
        }

        public string SiteName { get; set; }

        public WebWolConsoleConfig WebWolConsole { get; set; }
    }

    /// <summary>
    /// Settings of the web wake-up console; in older files (FC3.1) the whole web console section.
    /// </summary>
    public class WebWolConsoleConfig : ServerConfigXmlBase
    {
    }
}
