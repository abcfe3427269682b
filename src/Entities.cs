namespace PELTANIX.VUE.DeploymentManager.Entities
{
    /// <summary>
    /// A project that releases are made of.
    /// </summary>
    public class ProjectInfo
    {
        public int ProjectId { get; set; }
        public string ProjectName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// An environment that servers belong to.
    /// </summary>
    public class EnvironmentInfo
    {
        public int EnvironmentId { get; set; }
        public string EnvironmentName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// A server of an environment.
    /// </summary>
    public class ServerInfo
    {
        public int ServerId { get; set; }
        public string ServerName { get; set; }
        public int ServerTypeId { get; set; }
        public int EnvironmentId { get; set; }
    }

    /// <summary>
    /// A release of a project.
    /// </summary>
    public class ReleaseInfo
    {
        public int ReleaseId { get; set; }
        public int ProjectId { get; set; }
        public string VersionNumber { get; set; }
    }

    /// <summary>
    /// A deployment setting of a server in an environment.
    /// </summary>
    public class ServerSettingInfo
    {
        public int SettingId { get; set; }
        public int ServerId { get; set; }
        public int EnvironmentId { get; set; }
        public string SettingTypeName { get; set; }
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
        public int RefreshLibrary { get; set; }
    }

    /// <summary>
    /// The e-mail settings: SMTP server, sender and recipients.
    /// </summary>
    public class EmailDetailsInfo
    {
        public int EmailSettingId { get; set; }
        public string SmtpServer { get; set; }
        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
    }

    /// <summary>
    /// The project, environment and release that a deployment run is about.
    /// </summary>
    public class WindowsProjectInfo
    {
        public int ProjectId { get; set; }
        public int EnvironmentId { get; set; }
        public int ReleaseId { get; set; }
        public string Status { get; set; }
        public string FailureLog { get; set; }
        public string DBSytemTableInsertUpdateScript { get; set; }
        public string ConnectionStringForSYStableSettings { get; set; }
    }
}
