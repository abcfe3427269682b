/*
 * Runs a system-table script and checks the "TRUE" or "FALSE" it returns, then checks that a
 * rejected script surfaces the database's message in the exception. It also checks that saving an
 * assembly twice under one id keeps the latest bytes and source.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using PELTANIX.VUE.DeploymentManager.Data;
using PELTANIX.VUE.DeploymentManager.Entities;
using Xunit;

public class ScriptAndAssemblyTests
{
    [Fact]
    public void SystemTableScriptReportsWhetherItChangedRows()
    {
        var data = new DeploymentManagerData();
        string name = "Setting" + Guid.NewGuid().ToString("N");
        // The script is joined as text. The name holds only letters and hex digits, so it contains
        // no quote that could break the statement.
        string insert = "INSERT INTO SysSettings (DistributionId, SettingName, SettingValue) VALUES (41, '" + name + "', 'on')";

        Assert.Equal("TRUE", data.DbSystemTableInsertUpdate(new WindowsProjectInfo { DBSytemTableInsertUpdateScript = insert }));
        Assert.Equal("on", MariaDb.Scalar("SELECT SettingValue FROM SysSettings WHERE SettingName = @name", ("@name", name)));

        string update = "UPDATE SysSettings SET SettingValue = 'off' WHERE SettingName = '" + name + "-missing'";
        // The WHERE clause matches no row, so the call reports "FALSE" instead of failing.
        Assert.Equal("FALSE", data.DbSystemTableInsertUpdate(new WindowsProjectInfo { DBSytemTableInsertUpdateScript = update }));
    }

    [Fact]
    public void RejectedScriptThrowsWithMariaDbsMessage()
    {
        var script = new WindowsProjectInfo { DBSytemTableInsertUpdateScript = "UPDATE NoSuchTable SET x = 1" };
        var error = Assert.Throws<SqlException>(() => new DeploymentManagerData().DbSystemTableInsertUpdate(script));
        Assert.Contains("NoSuchTable", error.Message);
    }

    [Fact]
    public void AssemblyIsSavedAndReplacedInItsMaxForms()
    {
        var data = new DeploymentManagerData();
        string id = Guid.NewGuid().ToString("N").Substring(0, 9);
        // The byte cast wraps values above 255 into 0 to 255. For example, 256 becomes 0, so all
        // byte values occur.
        byte[] compiled = Enumerable.Range(0, 9000).Select(i => (byte)i).ToArray();
        // 4500 characters plus a non-ASCII letter check that long text and its encoding survive
        // the round trip.
        string code = "// " + new string('x', 4500) + " é";

        data.SaveAssembly(id, new byte[] { 1 }, "old");
        data.SaveAssembly(id, compiled, code);

        // MySQL's HEX and Convert.ToHexString both give upper-case digits, so the strings compare
        // directly.
        Assert.Equal(Convert.ToHexString(compiled), MariaDb.Scalar("SELECT HEX(CompiledCode) FROM CustomEntity WHERE AssemblyId = @id", ("@id", id)));
        Assert.Equal(code, MariaDb.Scalar("SELECT CSCode FROM CustomEntity WHERE AssemblyId = @id", ("@id", id)));
    }
}
