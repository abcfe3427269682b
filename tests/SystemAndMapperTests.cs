/*
 * Checks the system data source's XML and the removal of its namespace, then checks that the
 * mapping factory builds an entity from a DataSet and rejects unknown mapper names.
 */
using System;
using System.Data;
using PELTANIX.Common.DataMapper;
using PELTANIX.VUE.DeploymentManager.Data;
using PELTANIX.VUE.DeploymentManager.Entities;
using Xunit;

public class SystemAndMapperTests
{
    [Fact]
    public void SystemDataSourceLosesTheAppDataUriNamespaceOnlyWhenCleared()
    {
        var data = new DeploymentManagerData();
        string xml = data.GetSystemDataSource().ToString();
        // The namespace "urn:dm-tests" is expected in the test configuration's data source.
        Assert.Contains("xmlns=\"urn:dm-tests\"", xml);

        string cleared = data.ClearAppDataUri(xml, "urn:dm-tests");
        // Exactly that attribute, with its leading space, is removed and the rest of the text
        // stays as it was.
        Assert.Equal(xml.Replace(" xmlns=\"urn:dm-tests\"", ""), cleared);
        Assert.DoesNotContain("xmlns", cleared);
        // With an empty URI the text comes back unchanged.
        Assert.Equal(cleared, data.ClearAppDataUri(cleared, ""));
    }

    [Fact]
    public void MapperFillsANewEntityFromTheFirstRowsSameNamedColumns()
    {
        var table = new DataTable();
        // Column names differ from the property names only in case, and the text "7" must become
        // the int 7. The Unrelated column and the second row are ignored, and Description has no
        // column, so it stays null.
        table.Columns.Add("PROJECTID");
        table.Columns.Add("projectname");
        table.Columns.Add("Unrelated");
        table.Rows.Add("7", "First", "x");
        table.Rows.Add("8", "Second", "y");
        var dataSet = new DataSet();
        dataSet.Tables.Add(table);

        ProjectInfo project = MappingFactory.CreateMapper("ProjectDetailsMapper").ToDomainObject<ProjectInfo>(dataSet);

        Assert.Equal(7, project.ProjectId);
        Assert.Equal("First", project.ProjectName);
        Assert.Null(project.Description);
    }

    [Fact]
    public void UnregisteredMapperNameThrows()
    {
        Assert.Throws<ArgumentException>(() => MappingFactory.CreateMapper("NoSuchMapper"));
    }
}
