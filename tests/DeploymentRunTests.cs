/*
 * Integration tests that drive DeploymentManagerData against the live databases. Each test seeds
 * rows through the data class's save methods and through direct MariaDb inserts, then reads them
 * back through its query methods. A random string, new for every test because xUnit builds a fresh
 * instance per test, tags every name a test writes. That lets the assertions pick out the test's
 * own rows among rows left by other runs.
 */
using System;
using System.Data;
using System.Linq;
using PELTANIX.Common.DataMapper;
using PELTANIX.VUE.DeploymentManager.Data;
using PELTANIX.VUE.DeploymentManager.Entities;
using Xunit;

public class DeploymentRunTests
{
    readonly DeploymentManagerData data = new DeploymentManagerData();
    /// <summary>
    /// The first 12 of the 32 hex digits of a "N"-formatted Guid, so names differ between tests and
    /// runs.
    /// </summary>
    readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 12);

    [Fact]
    public void DeploymentRunReadsWhatTheProjectEnvironmentAndReleaseHold()
    {
        // The save methods return text that parses as the new row's id, which later entities refer
        // to.
        int project = int.Parse(data.SaveProjectDetails(new ProjectInfo { ProjectName = unique }));
        int deployed = int.Parse(data.SaveReleaseDetails(new ReleaseInfo { ProjectId = project, VersionNumber = "1.0" }));
        int pending = int.Parse(data.SaveReleaseDetails(new ReleaseInfo { ProjectId = project, VersionNumber = "1.1" }));
        int environment = int.Parse(data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentName = unique }));
        // A second environment with its own server lets the checks below tell environment-scoped
        // queries, which must leave it out, from GetRefreshLibEnvDetails, which lists servers of
        // both environments.
        int other = int.Parse(data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentName = unique + " other" }));
        int server = int.Parse(data.SaveServerDetails(new ServerInfo { ServerName = unique, EnvironmentId = environment }));
        data.SaveServerDetails(new ServerInfo { ServerName = unique + " other", EnvironmentId = other });
        // Only this setting has RefreshLibrary set, so GetWindowsRefreshLibraries must return
        // "bin" alone while the settings query returns both.
        data.SaveDeploymentSettingDetails(new ServerSettingInfo { ServerId = server, EnvironmentId = environment, SettingTypeName = "Copying the Application Files", SettingName = "bin", RefreshLibrary = 1 });
        data.SaveDeploymentSettingDetails(new ServerSettingInfo { ServerId = server, EnvironmentId = environment, SettingTypeName = "App pool", SettingName = "pool" });
        MariaDb.Scalar("INSERT INTO SysSettings (SettingName, SettingValue) VALUES (@n, @v)", ("@n", unique), ("@v", "C:\\lib"));
        MariaDb.Scalar("INSERT INTO SupportRuleSetting (ProjectId, SettingName) VALUES (@p, @n)", ("@p", project), ("@n", unique));
        // Two prechecks are support rules and one is for application files, so the category reads
        // split them as disk, memory and files, and GetWindowsPrechecks returns all three.
        foreach (var (category, name) in new[] { ("Support rule", "disk"), ("Application files", "files"), ("Support rule", "memory") })
            MariaDb.Scalar("INSERT INTO Precheck (ProjectId, Category, PrecheckName) VALUES (@p, @c, @n)", ("@p", project), ("@c", category), ("@n", name));
        // Release 1.0 is logged as applied in the run's environment, but 1.1 only in the other
        // one. For the run's environment 1.1 is therefore the only release still to deploy, while
        // the release list still holds both.
        data.InsertReleaseAppliedStatusintoLogtable(new WindowsProjectInfo { ProjectId = project, EnvironmentId = environment, ReleaseId = deployed, Status = "Success" });
        data.InsertReleaseAppliedStatusintoLogtable(new WindowsProjectInfo { ProjectId = project, EnvironmentId = other, ReleaseId = pending, Status = "Success" });
        var run = new WindowsProjectInfo { ProjectId = project, EnvironmentId = environment, ReleaseId = pending };

        // Assert.Equal on arrays compares element by element, so these checks also fix the row
        // order each query must return.
        Assert.Equal(unique, data.GetWindowsProjectDetails(run).Rows[0]["ProjectName"]);
        DataSet rules = data.GetWindowsSupportRules(run);
        Assert.Equal(new object[] { unique }, Values(rules.Tables["SUPPORTRULESSETTINGS"], "SettingName"));
        Assert.Equal(new object[] { "disk", "memory" }, Values(rules.Tables["SUPPORTRULESPRECHECKS"], "PrecheckName"));
        Assert.Equal(new object[] { "files" }, Values(rules.Tables["PRECHECKSFORAPPFILES"], "PrecheckName"));
        Assert.Equal(new object[] { "1.0", "1.1" }, Values(data.GetWindowsProjectReleaseDetails(run).Tables[0], "VersionNumber"));
        Assert.Equal(new object[] { "bin", "pool" }, Values(data.GetWindowsProjectReleaseAndDeploySettings(run), "SettingName"));
        Assert.Contains("C:\\lib", Values(data.GetWindowsDeploymentSystemSettings(run).Tables[0], "SettingValue"));
        Assert.Equal(new object[] { "1.1" }, Values(data.GetWindowsProjectReleaseToDeployDetails(run), "VersionNumber"));
        Assert.Equal("C:\\lib", data.GetWindowsSupportRulesSystemSettings(run).Rows[0]["SettingValue"]);
        Assert.Equal(new object[] { "disk", "files", "memory" }, Values(data.GetWindowsPrechecks(run), "PrecheckName"));
        Assert.Equal(new object[] { "bin" }, Values(data.GetWindowsRefreshLibraries(run), "SettingName"));
        Assert.Equal(new object[] { unique, unique + " other" }, Values(data.GetRefreshLibEnvDetails(run), "ServerName"));
    }

    [Fact]
    public void DeploymentRunWritesTheLogTheEndpointAndTheMail()
    {
        int release = int.Parse(data.SaveReleaseDetails(new ReleaseInfo { VersionNumber = unique }));
        // The failure text holds characters that XML must escape, and it has to come back
        // unchanged.
        string logId = data.InsertReleaseAppliedStatusintoLogtable(new WindowsProjectInfo { ReleaseId = release, Status = "Failure", FailureLog = "a < b & c" });
        DataRow logged = data.GetReleaseAppliedStatus(new ReleaseInfo { ReleaseId = release }).Rows[0];
        // The string logId equals the LogId cell only because columns arrive as text; the same
        // holds for the version numbers compared as strings above.
        Assert.Equal((logId, "Failure", "a < b & c"), (logged["LogId"], logged["Status"], logged["FailureLog"]));

        var endpoint = new ServerSettingInfo { SettingTypeName = "Endpoint Updates in Config", SettingName = "svc", SettingValue = "http://old" };
        endpoint.SettingId = int.Parse(data.SaveDeploymentSettingDetails(endpoint));
        endpoint.SettingValue = "http://new";
        // The endpoint setting takes the new address and answers "TRUE"; the App pool setting
        // below answers "FALSE".
        Assert.Equal("TRUE", data.UpdateEndpointAddressDetails(BaseData.SqlSerializeEntity(endpoint)));
        Assert.Equal("http://new", data.GetDeploymentSettings(new ServerSettingInfo { SettingId = endpoint.SettingId }).SettingValue);
        var pool = new ServerSettingInfo { SettingTypeName = "App pool", SettingValue = "v2" };
        pool.SettingId = int.Parse(data.SaveDeploymentSettingDetails(pool));
        pool.SettingValue = "v4";
        Assert.Equal("FALSE", data.UpdateEndpointAddressDetails(BaseData.SqlSerializeEntity(pool)));

        // 12 + 5000 = 5012 characters, which checks that a long message body is stored whole, not
        // cut short.
        string body = unique + new string('m', 5000);
        int mail = data.LogMailMessageInfoDetails("<mail to='a@example.org'/>", body);
        Assert.True(mail > 0);
        Assert.Equal(body, MariaDb.Scalar("SELECT MessageBody FROM EmailMessage WHERE EmailId = @id", ("@id", mail)));
    }

    /// <summary>
    /// Collects one column's values in row order for the order-sensitive comparisons.
    /// </summary>
    static object[] Values(DataTable table, string column) =>
        table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
}
