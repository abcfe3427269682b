// Saves two projects through DeploymentManagerData and prints the project list.
// Needs MariaDB and the SQL Server stand-in running: bash run.sh up
using System;
using System.Data;
using PELTANIX.VUE.DeploymentManager.Data;
using PELTANIX.VUE.DeploymentManager.Entities;

var data = new DeploymentManagerData();
data.SaveProjectDetails(new ProjectInfo { ProjectName = "Billing", Description = "Invoices and payments" });
data.SaveProjectDetails(new ProjectInfo { ProjectName = "Portal", Description = "Customer web portal" });

foreach (DataRow row in data.GetProjectList().Rows)
    Console.WriteLine($"{row["ProjectId"]}\t{row["ProjectName"]}\t{row["Description"]}");
