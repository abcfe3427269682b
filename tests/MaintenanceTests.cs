/*
 * Runs the deployment manager's maintenance calls against a live database and checks what they
 * read back, for environments, servers, releases, deployment settings, release logs, email
 * settings and the tree view. Each save call returns the row's id as text: a new id when no id is
 * given, and the same row updated when one is. The database is shared between runs, so every name
 * carries the instance's unique text, and the Column helpers keep only rows holding it, in the
 * order the procedure returned them. Release log rows have no save call, so that test writes them
 * straight through MariaDb.
 */
using System;
using System.Data;
using System.Linq;
using PELTANIX.VUE.DeploymentManager.Data;
using PELTANIX.VUE.DeploymentManager.Entities;
using Xunit;

public class MaintenanceTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own data object and unique
    /// text.
    /// </summary>
    readonly DeploymentManagerData data = new DeploymentManagerData();
    /// <summary>
    /// Twelve hex characters of a new Guid. Other runs' rows stay in the shared tables, and this
    /// text is how the assertions find only their own rows.
    /// </summary>
    readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 12);

    [Fact]
    public void EnvironmentsAreSavedListedReadUpdatedAndDeleted()
    {
        int test = int.Parse(data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentName = unique + " Test", Description = "QA" }));
        int live = int.Parse(data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentName = unique + " Live" }));

        // Test is saved before Live, yet Live comes first, so both lists are expected in name
        // order and not in insert order.
        Assert.Equal(new[] { unique + " Live", unique + " Test" }, Column(data.GetEnvironmentsList(), "EnvironmentName"));
        Assert.Equal(new[] { unique + " Live", unique + " Test" }, Column(data.GetEnvironmentNames(), "EnvironmentName"));
        Assert.Equal("QA", data.GetEnvironmentDetails(new EnvironmentInfo { EnvironmentId = test }).Description);

        // Passing an existing EnvironmentId makes this save rename the row instead of adding a new
        // one.
        data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentId = live, EnvironmentName = unique + " Prod" });
        Assert.Equal(unique + " Prod", data.GetEnvironmentDetails(new EnvironmentInfo { EnvironmentId = live }).EnvironmentName);
        Assert.Equal("Environment deleted.", data.DeleteEnvironmentDetails(new EnvironmentInfo { EnvironmentId = test }));
        // After the delete only the renamed row is left, which shows the delete removed the Test
        // row alone.
        Assert.Equal(new[] { unique + " Prod" }, Column(data.GetEnvironmentsList(), "EnvironmentName"));
    }

    [Fact]
    public void ServersAreSavedWithTheirTypeAndListedBesideTheReleases()
    {
        // The server types come from a lookup table, and the id for "Web Server" is read from it,
        // not fixed in the test.
        DataTable types = data.GetServerType("ServerType");
        Assert.Contains("Web Server", types.Rows.Cast<DataRow>().Select(r => (string)r["LookupName"]));
        int webType = Convert.ToInt32(types.Rows.Cast<DataRow>().Single(r => (string)r["LookupName"] == "Web Server")["LookupId"]);
        int environment = int.Parse(data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentName = unique }));
        int web = int.Parse(data.SaveServerDetails(new ServerInfo { ServerName = unique + " web", ServerTypeId = webType, EnvironmentId = environment }));
        // A second type id is derived from the web id, so the update below can be checked against
        // a stored value that differs from the web row's.
        int db = int.Parse(data.SaveServerDetails(new ServerInfo { ServerName = unique + " db", ServerTypeId = webType + 2, EnvironmentId = environment }));
        int project = int.Parse(data.SaveProjectDetails(new ProjectInfo { ProjectName = unique }));
        data.SaveReleaseDetails(new ReleaseInfo { ProjectId = project, VersionNumber = "2.0" });

        DataSet list = data.GetServersAndReleasesList();
        // The set's first table is found by its name, and the release table by its index.
        DataRow webRow = list.Tables["SERVERANDENVRONMENTLIST"].Rows.Cast<DataRow>().Single(r => r["ServerId"].ToString() == web.ToString());
        Assert.Equal("Web Server", webRow["ServerTypeName"]);
        Assert.Equal(unique, webRow["EnvironmentName"]);
        Assert.Contains(list.Tables[1].Rows.Cast<DataRow>(), r => r["ProjectName"].Equals(unique) && r["VersionNumber"].Equals("2.0"));

        data.SaveServerDetails(new ServerInfo { ServerId = db, ServerName = unique + " sql", ServerTypeId = webType + 2, EnvironmentId = environment });
        ServerInfo details = data.GetServerDetails(new ServerInfo { ServerId = db });
        Assert.Equal((unique + " sql", webType + 2, environment), (details.ServerName, details.ServerTypeId, details.EnvironmentId));
        Assert.Equal("Server deleted.", data.DeleteServerDetails(new ServerInfo { ServerId = db }));
        // Once a server is deleted, reading it by id gives null instead of an empty object.
        Assert.Null(data.GetServerDetails(new ServerInfo { ServerId = db }));
    }

    [Fact]
    public void ReleasesKnowThePreviousVersionOfTheirProject()
    {
        int project = int.Parse(data.SaveProjectDetails(new ProjectInfo { ProjectName = unique }));
        int other = int.Parse(data.SaveProjectDetails(new ProjectInfo { ProjectName = unique + " other" }));
        int first = int.Parse(data.SaveReleaseDetails(new ReleaseInfo { ProjectId = project, VersionNumber = "1.0" }));
        // A release of another project, saved between the two, must not count as this project's
        // previous version.
        data.SaveReleaseDetails(new ReleaseInfo { ProjectId = other, VersionNumber = "9.9" });
        int second = int.Parse(data.SaveReleaseDetails(new ReleaseInfo { ProjectId = project, VersionNumber = "1.1" }));

        Assert.Equal("1.1", data.GetReleaseDetails(new ReleaseInfo { ReleaseId = second }).VersionNumber);
        Assert.Equal("1.0", data.GetPreviousVersionNumber(new ReleaseInfo { ReleaseId = second, ProjectId = project }));
        // The first release has no earlier one, so the text "- Not Available -" comes back instead
        // of null.
        Assert.Equal("- Not Available -", data.GetPreviousVersionNumber(new ReleaseInfo { ReleaseId = first, ProjectId = project }));

        data.SaveReleaseDetails(new ReleaseInfo { ReleaseId = first, ProjectId = project, VersionNumber = "1.0.1" });
        // The previous version is read at call time: after the first release is renamed to 1.0.1,
        // the second release reports the new number.
        Assert.Equal("1.0.1", data.GetPreviousVersionNumber(new ReleaseInfo { ReleaseId = second, ProjectId = project }));
        Assert.Equal("Release deleted.", data.DeleteReleaseDetails(new ReleaseInfo { ReleaseId = first }));
        Assert.Equal("- Not Available -", data.GetPreviousVersionNumber(new ReleaseInfo { ReleaseId = second, ProjectId = project }));
    }

    [Fact]
    public void DeploymentSettingsAreMappedByTheirTypeAndComparedAcrossServers()
    {
        int environment = int.Parse(data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentName = unique }));
        int elsewhere = int.Parse(data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentName = unique + " other" }));
        int a = int.Parse(data.SaveServerDetails(new ServerInfo { ServerName = unique + " a", EnvironmentId = environment }));
        int b = int.Parse(data.SaveServerDetails(new ServerInfo { ServerName = unique + " b", EnvironmentId = environment }));
        int c = int.Parse(data.SaveServerDetails(new ServerInfo { ServerName = unique + " c", EnvironmentId = elsewhere }));
        // Save is the helper below and returns the new setting's id. Server a gets the shared pool
        // and a custom step, and server b gets the shared pool and one pool of its own.
        int shared = Save(a, environment, "App pool", "Shared" + unique, "v4");
        Save(b, environment, "App pool", "Shared" + unique, "v4");
        Save(b, environment, "App pool", "Only" + unique, "v4");
        int custom = Save(a, environment, "Custom step", "Step" + unique, "x");

        Assert.Equal(new[] { "Shared" + unique, "Step" + unique }, Column(data.GetServDeploymentSettingsList(a, environment), "SettingName"));
        ServerSettingInfo pool = data.GetDeploymentSettings(new ServerSettingInfo { SettingId = shared });
        Assert.Equal(("App pool", "v4", a), (pool.SettingTypeName, pool.SettingValue, pool.ServerId));
        var request = new ServerSettingInfo { SettingId = custom };
        // For a setting that is not an "App pool" the request object itself comes back unfilled,
        // as the null name on the next line confirms.
        Assert.Same(request, data.GetDeploymentSettings(request));
        Assert.Null(request.SettingName);

        // Only pools found on other servers and absent from server a are listed. "Shared" is on
        // both a and b, so "Only" is the single result.
        Assert.Equal(new[] { "Only" + unique }, Column(data.GetAppPoolsNotInCurrentServer(new ServerSettingInfo { ServerId = a }), "SettingName"));
        // Servers a and b are in the environment passed, so of this test's servers only c is
        // listed.
        Assert.Equal(new[] { unique + " c" }, Column(data.GetServersNotInEnvironmentId(environment.ToString()), "ServerName"));

        Assert.Equal("Setting deleted.", data.DeleteServDeploymentSettingDetails(new ServerSettingInfo { SettingId = custom }));
        Assert.Equal(new[] { "Shared" + unique }, Column(data.GetServDeploymentSettingsList(a, environment), "SettingName"));
    }

    [Fact]
    public void ReleaseAppliedStatusListsTheReleasesLogRows()
    {
        // The release is saved without a project; only its id is needed to hang log rows on it.
        int release = int.Parse(data.SaveReleaseDetails(new ReleaseInfo { VersionNumber = unique }));
        // The null log of the Success row is sent as a parameter value and is expected back as
        // DBNull.Value.
        foreach (var (status, log) in new[] { ("Failure", "disk full"), ("Success", (string)null) })
            MariaDb.Scalar("INSERT INTO ReleaseLog (ReleaseId, Status, FailureLog) VALUES (@r, @s, @l)",
                ("@r", release), ("@s", status), ("@l", log));

        DataTable rows = data.GetReleaseAppliedStatus(new ReleaseInfo { ReleaseId = release });
        // The rows are expected in the order they were inserted, Failure first.
        Assert.Equal(new[] { "Failure", "Success" }, rows.Rows.Cast<DataRow>().Select(r => r["Status"]));
        Assert.Equal("disk full", rows.Rows[0]["FailureLog"]);
        Assert.Equal(DBNull.Value, rows.Rows[1]["FailureLog"]);
    }

    [Fact]
    public void EmailSettingsAreSavedAndReadBack()
    {
        var saved = new EmailDetailsInfo { SmtpServer = "smtp." + unique, FromAddress = "dm@example.org", ToAddress = "a@example.org;b@example.org" };
        saved.EmailSettingId = int.Parse(data.SaveEmailSettingDetails(saved));
        // A second settings row exists, so the read below must choose by id and not by position.
        data.SaveEmailSettingDetails(new EmailDetailsInfo { SmtpServer = "other" });
        saved.ToAddress = "c@example.org";
        // Saving a row that already has an id returns that same id as text.
        Assert.Equal(saved.EmailSettingId.ToString(), data.SaveEmailSettingDetails(saved));

        EmailDetailsInfo read = data.GetEmailSettingDetails(new EmailDetailsInfo { EmailSettingId = saved.EmailSettingId });
        Assert.Equal((saved.SmtpServer, saved.FromAddress, "c@example.org"), (read.SmtpServer, read.FromAddress, read.ToAddress));
    }

    [Fact]
    public void TreeViewHangsReleasesUnderProjectsAndServersUnderEnvironments()
    {
        int project = int.Parse(data.SaveProjectDetails(new ProjectInfo { ProjectName = unique + " project" }));
        int release = int.Parse(data.SaveReleaseDetails(new ReleaseInfo { ProjectId = project, VersionNumber = unique + " 3.0" }));
        int environment = int.Parse(data.SaveEnvironmentDetails(new EnvironmentInfo { EnvironmentName = unique + " env" }));
        int server = int.Parse(data.SaveServerDetails(new ServerInfo { ServerName = unique + " server", EnvironmentId = environment }));

        // ToDictionary would throw on two equal node texts; the unique prefix keeps this test's
        // nodes apart from other rows.
        var nodes = data.GetTreeViewData().Tables["TREEVIEWDATA"].Rows.Cast<DataRow>()
            .Where(r => r["NodeText"].ToString().StartsWith(unique))
            .ToDictionary(r => r["NodeText"].ToString(), r => (r["NodeId"], r["ParentId"]));
        // A node id is a type letter, P, R, E or S, followed by the row id. Top-level project and
        // environment nodes have DBNull.Value as parent, and each release or server points at its
        // project or environment node.
        Assert.Equal(("P" + project, DBNull.Value), nodes[unique + " project"]);
        Assert.Equal(("R" + release, "P" + project), nodes[unique + " 3.0"]);
        Assert.Equal(("E" + environment, DBNull.Value), nodes[unique + " env"]);
        Assert.Equal(("S" + server, "E" + environment), nodes[unique + " server"]);
    }

    /// <summary>
    /// Builds a setting for the given server and environment, saves it, and parses the returned id.
    /// </summary>
    int Save(int server, int environment, string type, string name, string value) =>
        int.Parse(data.SaveDeploymentSettingDetails(new ServerSettingInfo { ServerId = server, EnvironmentId = environment, SettingTypeName = type, SettingName = name, SettingValue = value }));

    /// <summary>
    /// Binds the instance's unique text, so tests in this class filter with one argument.
    /// </summary>
    string[] Column(DataTable table, string column) => Column(table, column, unique);

    /// <summary>The column's values that hold a test's unique text, in the order the procedure gave.</summary>
    internal static string[] Column(DataTable table, string column, string unique) =>
        table.Rows.Cast<DataRow>().Select(r => r[column].ToString()).Where(v => v.Contains(unique)).ToArray();
}
