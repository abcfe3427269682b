/*
 * Integration tests for the entity, system-setting, entity-class and baseline-log reads of
 * DeploymentManagerData. Each test seeds rows tagged with its own random string, mostly by direct
 * MariaDb inserts, and checks that the read returns just those rows.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using PELTANIX.VUE.DeploymentManager.Data;
using Xunit;

public class EntityAndSystemTests
{
    readonly DeploymentManagerData data = new DeploymentManagerData();
    readonly string unique = Guid.NewGuid().ToString("N").Substring(0, 12);

    [Fact]
    public void EntityDataListsTheUserDefinedEntities()
    {
        MariaDb.Scalar("INSERT INTO UdfEntity (EntityName) VALUES (@n)", ("@n", unique));
        Assert.Contains(unique, data.GetEntityData().Tables["ENTITYDETAILS"].Rows.Cast<DataRow>().Select(r => r["EntityName"]));
    }

    [Fact]
    public void SystemDataHoldsTheSettingsOfTheDistributionAskedFor()
    {
        foreach (int distribution in new[] { 5, 6 })
            MariaDb.Scalar("INSERT INTO SysSettings (DistributionId, SettingName) VALUES (@d, @n)", ("@d", distribution), ("@n", unique));

        XElement source = data.GetSystemDataSource();
        Assert.Equal(new object[] { "5", "6" }, Distributions(data.GetSystemData(source)));
        // Single throws unless the source holds exactly one DISTRIBUTIONID element; setting it to
        // 6 narrows the result from both seeded distributions to 6 alone.
        source.Descendants().Single(e => e.Name.LocalName == "DISTRIBUTIONID").Value = "6";
        Assert.Equal(new object[] { "6" }, Distributions(data.GetSystemData(source)));
    }

    [Fact]
    public void EntityClassIsStoredUnderItsName()
    {
        string xml = "<ENTITYCLASS><ENTITYNAME>" + unique + "</ENTITYNAME><CODE>class A {}</CODE></ENTITYCLASS>";
        data.SaveEntityClass(xml);
        // The stored text must equal the input string exactly, not merely be equivalent XML.
        Assert.Equal(xml, MariaDb.Scalar("SELECT EntityXml FROM EntityClass WHERE EntityName = @n", ("@n", unique)));
    }

    [Fact]
    public void ObjectChangesAndBaselineScriptLogsAreReadByTheirName()
    {
        foreach (string name in new[] { unique, unique + "-other" })
        {
            // The "-other" rows share the name as a prefix and must not match the reads by exact
            // name.
            MariaDb.Scalar("INSERT INTO ObjectChange (ImplName, ObjectName) VALUES (@n, @o)", ("@n", name), ("@o", name + ".usp"));
            MariaDb.Scalar("INSERT INTO BaselineScriptLog (BaselineScriptVersion, ScriptName) VALUES (@n, @s)", ("@n", name), ("@s", name + ".sql"));
        }

        DataTable changes = data.GetPSspecificChangesFromBaseline(unique);
        Assert.Equal(new object[] { unique + ".usp" }, changes.Rows.Cast<DataRow>().Select(r => r["ObjectName"]));
        DataTable log = data.GetBaselineScriptLogDetails(unique);
        Assert.Equal(new object[] { unique + ".sql" }, log.Rows.Cast<DataRow>().Select(r => r["ScriptName"]));
    }

    /// <summary>
    /// Keeps only this test's SYSTEM rows; distribution ids arrive as text, hence the comparisons
    /// with "5" and "6".
    /// </summary>
    object[] Distributions(DataSet dataSet) =>
        dataSet.Tables["SYSTEM"].Rows.Cast<DataRow>().Where(r => r["SettingName"].Equals(unique)).Select(r => r["DistributionId"]).ToArray();
}
