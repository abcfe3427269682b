/*
 * Saves two projects, then lists, reads, renames and deletes them, with a Guid in every name so
 * the shared table's other rows are filtered out. The first name holds "&" and angle brackets, and
 * both the list and the names call must return it unchanged.
 */
using System;
using PELTANIX.VUE.DeploymentManager.Data;
using PELTANIX.VUE.DeploymentManager.Entities;
using Xunit;

public class ProjectTests
{
    [Fact]
    public void ProjectsAreSavedListedReadUpdatedAndDeleted()
    {
        var data = new DeploymentManagerData();
        string name = "Project " + Guid.NewGuid().ToString("N");
        int first = int.Parse(data.SaveProjectDetails(new ProjectInfo { ProjectName = name + " A & <1>", Description = "first" }));
        int second = int.Parse(data.SaveProjectDetails(new ProjectInfo { ProjectName = name + " B" }));

        Assert.Equal(new[] { name + " A & <1>", name + " B" }, MaintenanceTests.Column(data.GetProjectList(), "ProjectName", name));
        Assert.Equal(new[] { name + " A & <1>", name + " B" }, MaintenanceTests.Column(data.GetProjectNames(), "ProjectName", name));

        ProjectInfo details = data.GetProjectDetails(new ProjectInfo { ProjectId = first });
        Assert.Equal(first, details.ProjectId);
        Assert.Equal("first", details.Description);

        // An update returns the id it was given as text.
        Assert.Equal(second.ToString(), data.SaveProjectDetails(new ProjectInfo { ProjectId = second, ProjectName = name + " C" }));
        Assert.Equal(name + " C", data.GetProjectDetails(new ProjectInfo { ProjectId = second }).ProjectName);

        Assert.Equal("Project deleted.", data.DeleteProjectDetails(new ProjectInfo { ProjectId = first }));
        // Deleting the same id a second time is expected to return "Project not found." and not to
        // throw.
        Assert.Equal("Project not found.", data.DeleteProjectDetails(new ProjectInfo { ProjectId = first }));
        Assert.Equal(new[] { name + " C" }, MaintenanceTests.Column(data.GetProjectList(), "ProjectName", name));
    }
}
