namespace Obvilix.Server.Common
{
    /// <summary>
    /// Settings of the core actions that run synchronously.
    /// </summary>
    public class SynchronousCoreActionsConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the SOAP communication with the workstations' agents.
    /// </summary>
    public class SoapConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the server's WCF services.
    /// </summary>
    public class WcfServiceConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of workstation discovery.
    /// </summary>
    public class DiscoveryGroupsConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the alerts.
    /// </summary>
    public class AlertsConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the mail server the server sends mail through.
    /// </summary>
    public class SmtpServerConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the communication with the workstations.
    /// </summary>
    public class WorkstationCommunication : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the notifications that workstations send.
    /// </summary>
    public class WorkstationNotificationsConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the Windows updates on the workstations.
    /// </summary>
    public class UpdateWindowsConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the core's data extraction for reports.
    /// </summary>
    public class CoreEtlConfig : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// Settings of the workstations' online status column.
    /// </summary>
    public class CoreStatusColumnConfiguration : ServerConfigXmlBase
    {
    }

    /// <summary>
    /// The alerts the core runs by itself at set intervals, such as workstation health.
    /// </summary>
    public class CoreAlertsConfig : ServerConfigXmlBase
    {
    }
}
