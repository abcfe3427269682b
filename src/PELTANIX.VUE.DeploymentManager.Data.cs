/*
 * Provides data access for the deployment manager. Each public method wraps one stored procedure,
 * or one ad hoc SQL command, run against the database supplied by BaseData. Most methods follow
 * the same path: serialize the incoming entity with BaseData.SqlSerializeEntity, pass that string
 * as the single @aXml parameter, and then do one of four things. They load a DataSet, map a
 * DataSet to an entity through a named MappingFactory mapper, read a scalar, or read the
 * InputOutput @aXml value back after ExecuteNonQuery. Most commands take their timeout from the
 * shared static DATABASE_CONNECTION_TIMEOUT just before they run. A few methods open their own
 * SqlConnection or build a Database from configuration instead. Every method catches exceptions
 * only to throw the same exception object again.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Linq;

using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Newtonsoft.Json;
using System.Data.Common;

using PELTANIX.Common.DataMapper;
using PELTANIX.VUE.DeploymentManager.Entities;

namespace PELTANIX.VUE.DeploymentManager.Data
{
    /// <summary>
    /// Contains methods for data access for Deployment Manager
    /// </summary>
    public class DeploymentManagerData : BaseData
    {
        /// <summary>
        /// Command timeout in seconds, copied onto CommandTimeout by most methods just before their
        /// command runs. With 0, ADO.NET waits without limit. The field is public, static and
        /// writable, so assigning, say, 120 from anywhere changes the limit for every later command
        /// in every instance of this class. Commands already created keep the value they were
        /// given.
        /// </summary>
        public static int DATABASE_CONNECTION_TIMEOUT = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentManagerData" /> class.
        /// </summary>
        public DeploymentManagerData()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeploymentManagerData"/> class.
        /// </summary>
        /// <param name="instancename">The instancename.</param>
        public DeploymentManagerData(string instancename)
            : base(instancename)
        {
        }

        #region project maintenance

        /// <summary>
        /// Gets the project list.
        /// </summary>
        /// <returns>The DataTable with projects item</returns>
        public DataTable GetProjectList()
        {
            // Runs pDMRg_ProjectDetails with no parameters and returns its first result set as a
            // table named PROJECTLIST. GetProjectNames calls the same procedure, so changing its
            // columns changes what both callers receive.
            try
            {
                string strCommandText = "pDMRg_ProjectDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                // Read from the shared static at this moment, so a later change to
                // DATABASE_CONNECTION_TIMEOUT does not affect this command.
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsTypes = new DataSet("PROJECTLIST");
                // LoadDataSet puts the first result set under the name given here. Any further
                // result sets keep the data adapter's default names such as Table1, so the lookup
                // below sees only the first.
                Database.LoadDataSet(queryCommand, dsTypes, "PROJECTLIST");
                // The name must match the one passed to LoadDataSet exactly. The
                // DataTableCollection indexer returns null for an unknown name rather than
                // throwing, so a spelling mismatch would reach the caller as a null table.
                return dsTypes.Tables["PROJECTLIST"];
            }
            catch (System.Exception ex)
            {
                // Throws the caught exception object again without logging or wrapping it, so a
                // SqlException or timeout reaches the caller with its original type and message.
                throw ex;
            }
        }

        /// <summary>
        /// Gets the project details.
        /// </summary>
        /// <param name="projectDetails">The project details.</param>
        /// <returns>The ProjectInfo, the Projects Details</returns>
        public ProjectInfo GetProjectDetails(ProjectInfo projectDetails)
        {
            // Serialization happens before the try block, so a failure in SqlSerializeEntity
            // reaches the caller directly instead of passing through the catch below. The
            // resulting string is the only input pDMRg_ProjectEditDetails receives.
            string projectDetailAsString = BaseData.SqlSerializeEntity(projectDetails);
            string strCommandText = "pDMRg_ProjectEditDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // The procedure gets the whole serialized ProjectInfo rather than separate key values.
            // Whatever fields it needs, such as an identifier, must therefore be set on the entity
            // before the call.
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, projectDetailAsString);
            try
            {
                DataSet dsDetails = new DataSet("PROJECTDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "PROJECTDETAILS");
                // The mapper is looked up by the string ProjectDetailsMapper and converts the
                // whole DataSet, not just one table, into the ProjectInfo returned. The result
                // comes from the mapper, not from the argument. A mapper name that is not
                // registered fails at run time, not at compile time.
                return MappingFactory.CreateMapper("ProjectDetailsMapper").ToDomainObject<ProjectInfo>(dsDetails);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Save the Project Details
        /// </summary>
        /// <param name="projectDetails">The project details.</param>
        /// <returns>The ProjectId, As a String</returns>
        public string SaveProjectDetails(ProjectInfo projectDetails)
        {
            // Save path: serialize the project, pass it to pDMRs_ProjectDetails, and return the
            // single value the procedure selects, as text.
            string projectDetailsAsString = BaseData.SqlSerializeEntity(projectDetails);
            string strCommandText = "pDMRs_ProjectDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, projectDetailsAsString);
            try
            {
                // ExecuteScalar returns the first column of the first row of the first result set
                // and ignores everything else the procedure returns.
                object value = Database.ExecuteScalar(queryCommand);
                // Convert.ToString turns both null (no rows at all) and DBNull into an empty
                // string, so callers never receive null. For example, a returned int 17 becomes
                // "17".
                return Convert.ToString(value);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Delete the Project Details
        /// </summary>
        /// <param name="projectDetails">The project details.</param>
        /// <returns>The deleted result</returns>
        public string DeleteProjectDetails(ProjectInfo projectDetails)
        {
            // Delete path: the serialized project goes to pDMRd_ProjectDetails, which can write
            // its result back into the same parameter.
            string projectDetailsAsString = BaseData.SqlSerializeEntity(projectDetails);
            string strCommandText = "pDMRd_ProjectDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // @aXml is InputOutput, so the procedure can overwrite it. The serialized string is
            // passed both as the source column and as the initial value. The source column only
            // matters when the parameter is used by a data adapter update; a direct
            // ExecuteNonQuery uses the value.
            Database.AddParameter(queryCommand, "@aXml", DbType.String, ParameterDirection.InputOutput, projectDetailsAsString, DataRowVersion.Current, projectDetailsAsString);
            try
            {
                // Output parameter values are available only after the command has finished, which
                // is why the read comes after ExecuteNonQuery and not before.
                Database.ExecuteNonQuery(queryCommand);
                Object objDelResult = Database.GetParameterValue(queryCommand, "@aXml");
                // If the procedure leaves @aXml unchanged, the caller gets its own serialized
                // input back. If the procedure sets it to NULL, DBNull.ToString gives an empty
                // string.
                return objDelResult.ToString();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the project names.
        /// </summary>
        /// <returns>The DataTable with Project Item</returns>
        public DataTable GetProjectNames()
        {
            // Same procedure and parameters as GetProjectList. The rows are loaded under the table
            // name PROJECTNAMES instead, so the two methods return the same data under different
            // table names.
            try
            {
                string strCommandText = "pDMRg_ProjectDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsTypes = new DataSet("PROJECTNAMES");
                Database.LoadDataSet(queryCommand, dsTypes, "PROJECTNAMES");
                return dsTypes.Tables["PROJECTNAMES"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion project maintenance

        #region Environment Maintenance

        /// <summary>
        /// Gets the environments list.
        /// </summary>
        /// <returns>The DataTable with items of Environment. </returns>
        public DataTable GetEnvironmentsList()
        {
            // Runs pDMRg_EnvironmentDetails with no parameters and returns the first result set as
            // ENVIRONMENTLIST. GetEnvironmentNames runs the same procedure.
            try
            {
                string strCommandText = "pDMRg_EnvironmentDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsTypes = new DataSet("ENVIRONMENTLIST");
                Database.LoadDataSet(queryCommand, dsTypes, "ENVIRONMENTLIST");
                // Returns null if LoadDataSet did not create a table under exactly this name.
                return dsTypes.Tables["ENVIRONMENTLIST"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the environment details.
        /// </summary>
        /// <param name="environmentDetails">The environment details.</param>
        /// <returns>The Environment Details</returns>
        public EnvironmentInfo GetEnvironmentDetails(EnvironmentInfo environmentDetails)
        {
            // Serializes the EnvironmentInfo outside the try block. The serialized string is the
            // only input to pDMRg_EnvironmentEditDetails.
            string environmentDetailAsString = BaseData.SqlSerializeEntity(environmentDetails);
            string strCommandText = "pDMRg_EnvironmentEditDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // The environment's key fields travel inside this single string, so they must be set
            // on the entity before calling.
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, environmentDetailAsString);
            try
            {
                DataSet dsDetails = new DataSet("ENVIRONMENTDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "ENVIRONMENTDETAILS");
                // EnvironmentDetailsMapper builds the returned EnvironmentInfo from every table in
                // dsDetails. The argument object is used only to produce the request string.
                return MappingFactory.CreateMapper("EnvironmentDetailsMapper").ToDomainObject<EnvironmentInfo>(dsDetails);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Save the Environment Details
        /// </summary>
        /// <param name="environmentDetails">The environment details.</param>
        /// <returns>The EnvironmentId, As a String</returns>
        public string SaveEnvironmentDetails(EnvironmentInfo environmentDetails)
        {
            // Sends the serialized environment to pDMRs_EnvironmentDetails and returns its scalar
            // result as text.
            string environmentDetailsAsString = BaseData.SqlSerializeEntity(environmentDetails);
            string strCommandText = "pDMRs_EnvironmentDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, environmentDetailsAsString);
            try
            {
                object value = Database.ExecuteScalar(queryCommand);
                // No rows and a DBNull result both become an empty string, so an empty return
                // means the procedure selected no usable value.
                return Convert.ToString(value);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the Environment Details
        /// </summary>
        /// <param name="environmentInfo">The environmentInfo.</param>
        /// <returns>The Delete Message, As a String</returns>
        public string DeleteEnvironmentDetails(EnvironmentInfo environmentInfo)
        {
            // Sends the serialized environment to pDMRd_EnvironmentDetails through an InputOutput
            // parameter so the procedure can replace it with its reply.
            string environmentDetailsAsString = BaseData.SqlSerializeEntity(environmentInfo);
            string strCommandText = "pDMRd_EnvironmentDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // The same string fills the source column and the value. Only the value is used when
            // the command is executed directly.
            Database.AddParameter(queryCommand, "@aXml", DbType.String, ParameterDirection.InputOutput, environmentDetailsAsString, DataRowVersion.Current, environmentDetailsAsString);
            try
            {
                Database.ExecuteNonQuery(queryCommand);
                // Read after execution, when the output value has been set. If the procedure does
                // not assign @aXml, the serialized input comes back unchanged.
                Object objDelResult = Database.GetParameterValue(queryCommand, "@aXml");
                // A NULL written by the procedure comes back as DBNull, whose ToString is an empty
                // string.
                return objDelResult.ToString();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the environment names.
        /// </summary>
        /// <returns>The DataTable with Environment Names</returns>
        public DataTable GetEnvironmentNames()
        {
            // Same call as GetEnvironmentsList, exposed under the table name ENVIRONMENTNAMES.
            // Rows and columns are identical.
            try
            {
                string strCommandText = "pDMRg_EnvironmentDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsTypes = new DataSet("ENVIRONMENTNAMES");
                Database.LoadDataSet(queryCommand, dsTypes, "ENVIRONMENTNAMES");
                return dsTypes.Tables["ENVIRONMENTNAMES"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion Environment Maintenance

        #region Server Maintenance

        /// <summary>
        /// Gets the server type.
        /// </summary>
        /// <param name="Category">The category.</param>
        /// <returns>The Data Table with Server Type Items</returns>
        public DataTable GetServerType(string Category)
        {
            try
            {
                // pDMRg_Common is shared lookup storage: the Category text decides which rows come
                // back. This method only labels the result table SERVERTYPES.
                string strCommandText = "pDMRg_Common";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                // Category is passed through as given, with no trimming or validation.
                Database.AddInParameter(queryCommand, "@pCATEGORY", DbType.String, Category);
                DataSet dsTypes = new DataSet("SERVERTYPES");
                Database.LoadDataSet(queryCommand, dsTypes, "SERVERTYPES");
                return dsTypes.Tables["SERVERTYPES"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the servers and releases list.
        /// </summary>
        /// <returns>The dataset, with list of Servers and Releases</returns>
        public DataSet GetServersAndReleasesList()
        {
            try
            {
                // Returns the whole DataSet rather than one table, so callers can reach more than
                // one result set of pDMRg_ServerAndReleasesDetails.
                string strCommandText = "pDMRg_ServerAndReleasesDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsTypes = new DataSet("SERVERANDENVRONMENTLIST");
                // The first result set is named SERVERANDENVRONMENTLIST, spelled exactly as here.
                // Any further result sets keep the adapter's default names, Table1, Table2 and so
                // on, in the order the procedure returns them.
                Database.LoadDataSet(queryCommand, dsTypes, "SERVERANDENVRONMENTLIST");
                return dsTypes;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the server details.
        /// </summary>
        /// <param name="serverDetails">The server details.</param>
        /// <returns>The Server Details</returns>
        public ServerInfo GetServerDetails(ServerInfo serverDetails)
        {
            // Serializes the ServerInfo for pDMRg_ServerEditDetails, outside the try block like
            // the other entity-based readers.
            string serverDetailAsString = BaseData.SqlSerializeEntity(serverDetails);
            string strCommandText = "pDMRg_ServerEditDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, serverDetailAsString);
            try
            {
                DataSet dsDetails = new DataSet("SERVERDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "SERVERDETAILS");
                // ServerDetailsMapper converts the complete DataSet into the ServerInfo returned.
                // Any extra result sets the procedure adds are visible to the mapper.
                return MappingFactory.CreateMapper("ServerDetailsMapper").ToDomainObject<ServerInfo>(dsDetails);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Save the server Details
        /// </summary>
        /// <param name="serverInfo">The server details.</param>
        /// <returns>The Server Id, As a String</returns>
        public string SaveServerDetails(ServerInfo serverInfo)
        {
            // Saves through pDMRs_ServerDetails and returns the first column of the first row as
            // text, or an empty string when there is none.
            string serverDetailsAsString = BaseData.SqlSerializeEntity(serverInfo);
            string strCommandText = "pDMRs_ServerDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, serverDetailsAsString);
            try
            {
                object value = Database.ExecuteScalar(queryCommand);
                return Convert.ToString(value);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the server details.
        /// </summary>
        /// <param name="serverInfo">The server details.</param>
        /// <returns>The delete server details, as a string</returns>
        public string DeleteServerDetails(ServerInfo serverInfo)
        {
            // Deletes through pDMRd_ServerDetails. The reply travels back in the same @aXml
            // parameter that carried the request.
            string serverDetailAsString = BaseData.SqlSerializeEntity(serverInfo);
            string strCommandText = "pDMRd_ServerDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);

            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // InputOutput lets one parameter carry the request in and the procedure's result out.
            Database.AddParameter(queryCommand, "@aXml", DbType.String, ParameterDirection.InputOutput, serverDetailAsString, DataRowVersion.Current, serverDetailAsString);
            try
            {
                Database.ExecuteNonQuery(queryCommand);
                Object objDelResult = Database.GetParameterValue(queryCommand, "@aXml");
                // Returns the text the procedure left in @aXml: the original serialized server if
                // it was not changed, or an empty string if it was set to NULL.
                return objDelResult.ToString();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion Server Maintenance

        #region Release Maintenance

        /// <summary>
        /// Gets the release details.
        /// </summary>
        /// <param name="releaseDetails">The release details.</param>
        /// <returns>The Release details</returns>
        public ReleaseInfo GetReleaseDetails(ReleaseInfo releaseDetails)
        {
            // Serializes the ReleaseInfo for pDMRg_ReleaseEditDetails. The procedure sees the
            // entity only as this one string.
            string releaseDetailAsString = BaseData.SqlSerializeEntity(releaseDetails);
            string strCommandText = "pDMRg_ReleaseEditDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);

            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, releaseDetailAsString);
            try
            {
                DataSet dsDetails = new DataSet("RELEASEDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "RELEASEDETAILS");
                // ReleaseDetailsMapper turns the loaded DataSet into the ReleaseInfo returned.
                return MappingFactory.CreateMapper("ReleaseDetailsMapper").ToDomainObject<ReleaseInfo>(dsDetails);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the previous version number.
        /// </summary>
        /// <param name="releaseDetails">The release details.</param>
        /// <returns>The Previous version number</returns>
        public string GetPreviousVersionNumber(ReleaseInfo releaseDetails)
        {
            // Sends the serialized release to pDMRg_PreviousReleaseVersion and reads a single
            // column from its first result set.
            string releaseProjectInfoDetailAsString = BaseData.SqlSerializeEntity(releaseDetails);
            string strCommandText = "pDMRg_PreviousReleaseVersion";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, releaseProjectInfoDetailAsString);
            try
            {
                DataSet dsDetails = new DataSet("RELEASEDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "RELEASEDETAILS");
                // Tables[0] is the RELEASEDETAILS table just loaded. With at least one row, the
                // PREVIOUSVERSIONNUMBER column of the first row is returned; for example, 3.2
                // becomes "3.2" and DBNull becomes "". Later rows are ignored. With zero rows the
                // fixed text "- Not Available -" is returned. A missing column throws
                // ArgumentException, which reaches the caller.
                if (dsDetails.Tables[0].Rows.Count > 0)
                    return Convert.ToString(dsDetails.Tables[0].Rows[0]["PREVIOUSVERSIONNUMBER"]);
                else
                    return "- Not Available -";
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Save  the Release Details
        /// </summary>
        /// <param name="releaseInfo">The release details.</param>
        /// <returns>The ReleaseId, As a String</returns>
        public string SaveReleaseDetails(ReleaseInfo releaseInfo)
        {
            // Saves through pDMRs_ReleaseDetails and returns the procedure's scalar result
            // converted to text.
            string releaseDetailsAsString = BaseData.SqlSerializeEntity(releaseInfo);
            string strCommandText = "pDMRs_ReleaseDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, releaseDetailsAsString);
            try
            {
                object value = Database.ExecuteScalar(queryCommand);
                // Null and DBNull both convert to an empty string here.
                return Convert.ToString(value);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the release details.
        /// </summary>
        /// <param name="releaseInfo">The release details.</param>
        /// <returns>The Delete Message, As a String</returns>
        public string DeleteReleaseDetails(ReleaseInfo releaseInfo)
        {
            // Deletes through pDMRd_ReleaseDetails, reading the reply from the same InputOutput
            // parameter.
            string releaseDetailsAsString = BaseData.SqlSerializeEntity(releaseInfo);
            string strCommandText = "pDMRd_ReleaseDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // The serialized release is both the initial value and the source column. Only the
            // value matters for this direct call.
            Database.AddParameter(queryCommand, "@aXml", DbType.String, ParameterDirection.InputOutput, releaseDetailsAsString, DataRowVersion.Current, releaseDetailsAsString);
            try
            {
                Database.ExecuteNonQuery(queryCommand);
                Object objDelResult = Database.GetParameterValue(queryCommand, "@aXml");
                // Returns whatever the procedure left in @aXml, with NULL turned into an empty
                // string.
                return objDelResult.ToString();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion Release Maintenance

        #region Server Environment Deployment settings Maintenance

        /// <summary>
        /// Gets the serv deployment settings list.
        /// </summary>
        /// <param name="ServerID">The server ID.</param>
        /// <param name="EnvironmentID">The environment ID.</param>
        /// <returns>The Data Table with Server Deployment Settings</returns>
        public DataTable GetServDeploymentSettingsList(int ServerID, int EnvironmentID)
        {
            try
            {
                // Loads the settings for one server and environment pair as
                // SERVERDEPLOYMENTSETTINGS.
                string strCommandText = "pDMRg_ServerDeploymentSettings";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                // The int arguments are declared as DbType.String, so the provider converts them;
                // for example, 5 is sent as the text "5".
                Database.AddInParameter(queryCommand, "@pSERVERID", DbType.String, ServerID);
                Database.AddInParameter(queryCommand, "@pEnvironmentID", DbType.String, EnvironmentID);
                DataSet dsTypes = new DataSet("SERVERDEPLOYMENTSETTINGS");
                Database.LoadDataSet(queryCommand, dsTypes, "SERVERDEPLOYMENTSETTINGS");
                return dsTypes.Tables["SERVERDEPLOYMENTSETTINGS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the serv deployment setting details.
        /// </summary>
        /// <param name="servSettingInfo">The server deployment setting information.</param>
        /// <returns>The Delete Message, As a String</returns>
        public string DeleteServDeploymentSettingDetails(ServerSettingInfo servSettingInfo)
        {
            // Deletes one deployment setting through pDMRd_ServerDeploymentSettings and returns
            // the reply written into @aXml.
            string serverDeploymentSettingsAsString = BaseData.SqlSerializeEntity(servSettingInfo);
            string strCommandText = "pDMRd_ServerDeploymentSettings";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // InputOutput, so the procedure can replace the serialized setting with its own result
            // text.
            Database.AddParameter(queryCommand, "@aXml", DbType.String, ParameterDirection.InputOutput, serverDeploymentSettingsAsString, DataRowVersion.Current, serverDeploymentSettingsAsString);
            try
            {
                Database.ExecuteNonQuery(queryCommand);
                Object objDelResult = Database.GetParameterValue(queryCommand, "@aXml");
                // The serialized input comes back unchanged if the procedure does not assign
                // @aXml, and an empty string comes back if it assigns NULL.
                return objDelResult.ToString();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the deployment settings .
        /// </summary>
        /// <param name="servSettingDetails">The server deployment setting details.</param>
        /// <returns>
        /// The Server Deployment Setting Details
        /// </returns>
        public ServerSettingInfo GetDeploymentSettings(ServerSettingInfo servSettingDetails)
        {
            // Serializes the requested setting and loads its details through
            // pDMRg_ServerDeploymentSettingEditDetails. The setting type text then decides which
            // mapper builds the result.
            string servSettingDetailAsString = BaseData.SqlSerializeEntity(servSettingDetails);
            string strCommandText = "pDMRg_ServerDeploymentSettingEditDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, servSettingDetailAsString);
            try
            {
                // The DataSet and table name are local only. The type check below reads Tables[0],
                // which is this table.
                DataSet dsDetails = new DataSet("SERVERDEPLOYMNETSETTINGS");
                Database.LoadDataSet(queryCommand, dsDetails, "SERVERDEPLOYMNETSETTINGS");
                // Dispatches on SETTINGTYPENAME in the first row. Each exact, case-sensitive text
                // selects one mapper: "App pool" selects AppPoolMapper and "Deploy Report" selects
                // DeployReportMapper. The checks run in order, the first match returns, and the
                // chosen mapper builds the result from the whole DataSet. "App Pool", differing
                // only in case, or DBNull, which gives "", matches nothing and falls through. With
                // zero rows, Rows[0] throws IndexOutOfRangeException.
                if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("App pool"))
                    return MappingFactory.CreateMapper("AppPoolMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Virtual Directory"))
                    return MappingFactory.CreateMapper("VirtualDirectoryMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Execute DB Script"))
                    return MappingFactory.CreateMapper("ExecuteDBScriptsMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Deploy Report"))
                    return MappingFactory.CreateMapper("DeployReportMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("App Settings Updates in Config"))
                    return MappingFactory.CreateMapper("AppSettingsMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Connection String Updates in Config"))
                    return MappingFactory.CreateMapper("ConnStringSettingsMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Replace String in Config"))
                    return MappingFactory.CreateMapper("ReplaceStringSettingsMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Endpoint Updates in Config"))
                    return MappingFactory.CreateMapper("EndpointSettingsMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Windows Service Installing"))
                    return MappingFactory.CreateMapper("WinServiceMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Exe_Bat_Msi File Installing"))
                    return MappingFactory.CreateMapper("ExeBatMsiFileInstallingMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
                else if (dsDetails.Tables[0].Rows[0]["SETTINGTYPENAME"].ToString().Equals("Copying the Application Files"))
                    return MappingFactory.CreateMapper("CopyingFilesSettingsMapper").ToDomainObject<ServerSettingInfo>(dsDetails);
            }
            catch (System.Exception ex)
            {
                // The IndexOutOfRangeException from an empty result, a missing SETTINGTYPENAME
                // column, and mapper failures all leave through this same throw.
                throw ex;
            }
            // Reached only when no known setting type text matched. The caller then gets back the
            // very object it passed in, with nothing loaded from the database.
            return servSettingDetails;
        }

        /// <summary>
        /// Saves the deployment setting details.
        /// </summary>
        /// <param name="servSettingInfo">The server deployment setting details.</param>
        /// <returns>
        /// The Save Message
        /// </returns>
        public string SaveDeploymentSettingDetails(ServerSettingInfo servSettingInfo)
        {
            // Saves a deployment setting through pDMRs_DeploymentServerSettings. The procedure's
            // scalar reply is returned as text.
            string serverDeploymentSettingsAsString = BaseData.SqlSerializeEntity(servSettingInfo);
            string strCommandText = "pDMRs_DeploymentServerSettings";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, serverDeploymentSettingsAsString);
            try
            {
                object value = Database.ExecuteScalar(queryCommand);
                // An empty string means the procedure returned no rows or a NULL value.
                return Convert.ToString(value);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the app pools not in current server.
        /// </summary>
        /// <param name="servSettingInfo">The serv setting information.</param>
        /// <returns>The App pool details, as a data table</returns>
        public DataTable GetAppPoolsNotInCurrentServer(ServerSettingInfo servSettingInfo)
        {
            // Serializes the setting so pDMRg_AppPools can decide which app pools to return. All
            // filtering happens in the procedure.
            string servpoolSettingsAsString = BaseData.SqlSerializeEntity(servSettingInfo);
            string strCommandText = "pDMRg_AppPools";
            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, servpoolSettingsAsString);
            try
            {
                DataSet dsTypes = new DataSet("APPPOOLDETAILS");
                Database.LoadDataSet(queryCommand, dsTypes, "APPPOOLDETAILS");
                // Returns only the first result set, named APPPOOLDETAILS, or null if no table was
                // created under that name.
                return dsTypes.Tables["APPPOOLDETAILS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the servers not in environment identifier.
        /// </summary>
        /// <param name="EnvironmentId">The environment identifier.</param>
        /// <returns>The Server details, as data table</returns>
        public DataTable GetServersNotInEnvironmentId(string EnvironmentId)
        {
            try
            {
                // Returns the servers that pDMRg_GetServers selects for the given environment id.
                string strCommandText = "pDMRg_GetServers";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsTypes = new DataSet("SERVERS");
                // The parameter is added after the DataSet is created but before LoadDataSet runs,
                // which is the only point at which the order matters. The id is sent as text
                // exactly as given.
                Database.AddInParameter(queryCommand, "@pEnvironmentID", DbType.String, EnvironmentId);
                Database.LoadDataSet(queryCommand, dsTypes, "SERVERS");
                return dsTypes.Tables["SERVERS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        #endregion Server Environment Deployment settings Maintenance

        #region status check

        /// <summary>
        /// Gets the status of the release applied.
        /// </summary>
        /// <param name="releaseInfo">The release information.</param>
        /// <returns>The Data Table with Success Status and Failure Log Details</returns>
        public DataTable GetReleaseAppliedStatus(ReleaseInfo releaseInfo)
        {
            try
            {
                // Unlike most entity-based methods, serialization here is inside the try block, so
                // its exceptions pass through the catch. The end result for the caller is the same
                // exception.
                string releaseDetailsAsString = BaseData.SqlSerializeEntity(releaseInfo);
                string strCommandText = "pDMRg_ReleaseAppliedStaus";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, releaseDetailsAsString);
                DataSet dsList = new DataSet("RELEASEAPPLIEDSTATUS");
                Database.LoadDataSet(queryCommand, dsList, "RELEASEAPPLIEDSTATUS");
                // One table, RELEASEAPPLIEDSTATUS, holding whatever status rows
                // pDMRg_ReleaseAppliedStaus returns for the serialized release.
                return dsList.Tables["RELEASEAPPLIEDSTATUS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion status check

        #region Email Setting Details Maintenance

        /// <summary>
        /// Gets the email setting details.
        /// </summary>
        /// <param name="emailSettingDetails">The Email setting details.</param>
        /// <returns>The EmailDetails</returns>
        public EmailDetailsInfo GetEmailSettingDetails(EmailDetailsInfo emailSettingDetails)
        {
            // Serializes the EmailDetailsInfo for pDMRg_EmailSettingDetails. The procedure sees it
            // only as this string.
            string emailSettingDetailAsString = BaseData.SqlSerializeEntity(emailSettingDetails);
            string strCommandText = "pDMRg_EmailSettingDetails";

            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);

            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, emailSettingDetailAsString);
            try
            {
                DataSet dsDetails = new DataSet("EMAILSETTINGDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "EMAILSETTINGDETAILS");
                // EmailSettingDetailsMapper converts the DataSet into the EmailDetailsInfo
                // returned.
                return MappingFactory.CreateMapper("EmailSettingDetailsMapper").ToDomainObject<EmailDetailsInfo>(dsDetails);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves the email setting details.
        /// </summary>
        /// <param name="emailDetailsInfo">The email details information.</param>
        /// <returns>The email Id</returns>
        public string SaveEmailSettingDetails(EmailDetailsInfo emailDetailsInfo)
        {
            // Saves email settings through pDMRs_EmailSettingDetails and returns the scalar reply
            // as text.
            string emailDetailsInfoAsString = BaseData.SqlSerializeEntity(emailDetailsInfo);
            string strCommandText = "pDMRs_EmailSettingDetails";
            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            Database.AddInParameter(queryCommand, "@aXml", DbType.String, emailDetailsInfoAsString);
            try
            {
                object value = Database.ExecuteScalar(queryCommand);
                // Convert.ToString gives an empty string for null or DBNull, never null.
                return Convert.ToString(value);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion Email Setting Details Maintenance

        #region TreeView

        /// <summary>
        /// Gets the tree view data.
        /// </summary>
        /// <returns>The Data set with Tree Data</returns>
        public DataSet GetTreeViewData()
        {
            try
            {
                // Returns the whole DataSet from pDMRg_WebTreeBindingData, so a caller can use
                // every result set the procedure produces.
                string strCommandText = "pDMRg_WebTreeBindingData";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsList = new DataSet("TREEVIEWDATA");
                // Only the first result set is named TREEVIEWDATA. Later ones keep the adapter's
                // default names.
                Database.LoadDataSet(queryCommand, dsList, "TREEVIEWDATA");
                return dsList;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion TreeView

        #region Main Window

        /// <summary>
        /// Gets the windows project details.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data Table with Project Details</returns>
        public DataTable GetWindowsProjectDetails(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // The Windows-project methods below all send the same serialized
                // WindowsProjectInfo as @aXml and differ only in procedure name and in how the
                // result is returned.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsProjectDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("PROJECTDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "PROJECTDETAILS");
                // Returns just the PROJECTDETAILS table, or null if no such table was created.
                return dsDetails.Tables["PROJECTDETAILS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the windows support rules.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data set with Windows support rules</returns>
        public DataSet GetWindowsSupportRules(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // The serialized project is sent to pDMRg_WindowsSupportRules, which returns
                // several result sets mapped by name on the load line below.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsSupportRules";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("PROJECTDETAILS");
                // The three names map the first three result sets in order: SUPPORTRULESSETTINGS,
                // SUPPORTRULESPRECHECKS, PRECHECKSFORAPPFILES. The DataSet's own name,
                // PROJECTDETAILS, plays no part in lookups. If the procedure reorders its result
                // sets, the data lands under the wrong names without error, and a name with no
                // matching result set produces no table.
                Database.LoadDataSet(queryCommand, dsDetails, "SUPPORTRULESSETTINGS", "SUPPORTRULESPRECHECKS", "PRECHECKSFORAPPFILES");
                return dsDetails;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the windows project release details.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data set with Windows Project Release Details</returns>
        public DataSet GetWindowsProjectReleaseDetails(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // Loads the releases for the serialized project through
                // pDMRg_WindowsProjectReleases.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsProjectReleases";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("PROJECTRELEASEDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "PROJECTRELEASEDETAILS");
                // Returns the DataSet rather than the table, so result sets after
                // PROJECTRELEASEDETAILS stay reachable under default names.
                return dsDetails;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the windows project release and deploy settings.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data Table with Windows project release  and deploy settings</returns>
        public DataTable GetWindowsProjectReleaseAndDeploySettings(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // Reads the deployment settings for the project's releases through
                // pDMRg_WindowsDeploymentSettingDetails.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsDeploymentSettingDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("PROJECTDEPLOYMENTDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "PROJECTDEPLOYMENTDETAILS");
                // Only the first result set, PROJECTDEPLOYMENTDETAILS, is returned.
                // GetWindowsRefreshLibraries uses the same table name for a different procedure.
                return dsDetails.Tables["PROJECTDEPLOYMENTDETAILS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the windows deployments system settings.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data set with Windows deployments system settings</returns>
        public DataSet GetWindowsDeploymentSystemSettings(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // Loads the system settings for deployment through
                // pDMRg_WindowsDeploymentSystemSettings.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsDeploymentSystemSettings";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("DEPLOYMENTSYSTEMSETTINGS");
                Database.LoadDataSet(queryCommand, dsDetails, "DEPLOYMENTSYSTEMSETTINGS");
                // The whole DataSet is returned, with the first result set named
                // DEPLOYMENTSYSTEMSETTINGS.
                return dsDetails;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the windows project release to deploy details.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data Table with Project Release Details</returns>
        public DataTable GetWindowsProjectReleaseToDeployDetails(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // Uses pDMRg_WindowsProjectReleasesToDeploy. The result uses the same table name
                // as GetWindowsProjectReleaseDetails but comes from a different procedure.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsProjectReleasesToDeploy";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("PROJECTRELEASEDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "PROJECTRELEASEDETAILS");
                // Returns only the PROJECTRELEASEDETAILS table, or null if none was created.
                return dsDetails.Tables["PROJECTRELEASEDETAILS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Insert Release into Log Table
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Log Id</returns>
        public string InsertReleaseAppliedStatusintoLogtable(WindowsProjectInfo windowsProjectInfo)
        {
            // Writes a release log entry through pDMRs_WindowsInsertReleaseLog. The reply, such as
            // the new log id, is read back from the InputOutput @aXml parameter.
            string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
            string strCommandText = "pDMRs_WindowsInsertReleaseLog";
            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // InputOutput, so the procedure can replace the serialized project with the text the
            // caller receives.
            Database.AddParameter(queryCommand, "@aXml", DbType.String, ParameterDirection.InputOutput, windowsProjectAsString, DataRowVersion.Current, windowsProjectAsString);
            try
            {
                Database.ExecuteNonQuery(queryCommand);
                Object objResult = Database.GetParameterValue(queryCommand, "@aXml");
                // Read after ExecuteNonQuery, once the output value is set. An unchanged parameter
                // returns the serialized input, and NULL returns an empty string.
                return objResult.ToString();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Update the Endpoint Address Details
        /// </summary>
        /// <param name="endpointdetails">The endpointdetails.</param>
        /// <returns>The update result, as a string</returns>
        public string UpdateEndpointAddressDetails(string endpointdetails)
        {
            // Unlike the entity-based methods, the caller supplies the @aXml text directly, and it
            // is sent without serialization.
            string strCommandText = "pDMRs_EndPointAddressDetail";
            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // The same text is the initial value and the source column of an InputOutput
            // parameter. The procedure's reply replaces it.
            Database.AddParameter(queryCommand, "@aXml", DbType.String, ParameterDirection.InputOutput, endpointdetails, DataRowVersion.Current, endpointdetails);
            try
            {
                Database.ExecuteNonQuery(queryCommand);
                Object objResult = Database.GetParameterValue(queryCommand, "@aXml");
                // Returns the text pDMRs_EndPointAddressDetail left in @aXml after the command
                // completed.
                return objResult.ToString();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the windows support rules system settings.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data Table with windows support rules settings</returns>
        public DataTable GetWindowsSupportRulesSystemSettings(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // Loads the system settings for support rules through
                // pDMRg_WindowsSupportRulesSystemSettings.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsSupportRulesSystemSettings";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("SUPPORTRULESETTINGS");
                Database.LoadDataSet(queryCommand, dsDetails, "SUPPORTRULESETTINGS");
                // Returns the SUPPORTRULESETTINGS table only. Note the single S between RULE and
                // SETTINGS, unlike the name used in GetWindowsSupportRules.
                return dsDetails.Tables["SUPPORTRULESETTINGS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the windows prechecks.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data Table with Windows prechecks settings</returns>
        public DataTable GetWindowsPrechecks(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // Loads precheck settings for the serialized project through
                // pDMRg_WindowsPrechecks.
                string windowsprechecksAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsPrechecks";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsprechecksAsString);
                DataSet dsDetails = new DataSet("PRECHECKSETTINGS");
                Database.LoadDataSet(queryCommand, dsDetails, "PRECHECKSETTINGS");
                // Returns the first result set as PRECHECKSETTINGS, or null if no table by that
                // name was created.
                return dsDetails.Tables["PRECHECKSETTINGS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Gets the windows refresh libraries.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data Table with Windows refresh libraries settings</returns>
        public DataTable GetWindowsRefreshLibraries(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // Loads refresh library details through
                // pDMRg_WindowsDeploymentSettingRefreshLibraryDetails.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsDeploymentSettingRefreshLibraryDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("PROJECTDEPLOYMENTDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "PROJECTDEPLOYMENTDETAILS");
                // Reuses the table name PROJECTDEPLOYMENTDETAILS, the same one
                // GetWindowsProjectReleaseAndDeploySettings uses for a different procedure.
                return dsDetails.Tables["PROJECTDEPLOYMENTDETAILS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Logs the mail message info details.
        /// </summary>
        /// <param name="emailMessageAsString">The email message as string.</param>
        /// <param name="bodyData">The body data.</param>
        /// <returns>The mail Id</returns>
        public int LogMailMessageInfoDetails(string emailMessageAsString, string bodyData)
        {
            try
            {
                // Sends the message text and body to pDMRs_EMail_Save_Message and turns the scalar
                // reply into an int. No CommandTimeout is assigned here, so the provider's default
                // applies.
                string strCommandText = "pDMRs_EMail_Save_Message";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                Database.AddInParameter(queryCommand, "@EMailString", DbType.String, emailMessageAsString);
                Database.AddInParameter(queryCommand, "@EMailBody", DbType.String, bodyData);
                // ExecuteScalar reads only the first column of the first row the procedure
                // returns.
                object objectEMailID = Database.ExecuteScalar(queryCommand);
                int outVal = 0;
                // outVal stays 0 when the scalar is null, DBNull (whose text is empty) or not an
                // integer. For example, "42" returns 42, while "abc" or "4.5" returns 0. Callers
                // cannot tell a stored id of 0 from no usable id.
                if (objectEMailID != null)
                { int.TryParse(objectEMailID.ToString(), out outVal); }
                return outVal;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inserts the ps system table.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>
        /// The Windows System table status
        /// </returns>
        public string DbSystemTableInsertUpdate(WindowsProjectInfo windowsProjectInfo)
        {
            // Each path that returns sets this to "TRUE" or "FALSE"; every failure leaves through
            // the throw instead.
            string isTrueOrFalse = string.Empty;
            // The SQL text comes from the entity itself and is run as a plain text command. A null
            // windowsProjectInfo throws NullReferenceException here, before the try block.
            string strQuery = windowsProjectInfo.DBSytemTableInsertUpdateScript;
            try
            {
                int intStatus = 0;
                string strConnectionString = string.Empty;
                // A null or empty ConnectionStringForSYStableSettings falls back to the "VUE"
                // entry in the configuration file's connectionStrings section, which must then
                // exist. Otherwise the entity's own connection string is used and may target a
                // different server.
                if (string.IsNullOrEmpty(windowsProjectInfo.ConnectionStringForSYStableSettings))
                    strConnectionString = ConfigurationManager.ConnectionStrings["VUE"].ToString();
                else
                    strConnectionString = windowsProjectInfo.ConnectionStringForSYStableSettings;

                // A dedicated SqlConnection, disposed by the using block even if ExecuteNonQuery
                // throws. It does not go through the inherited Database, so
                // DATABASE_CONNECTION_TIMEOUT is not applied and SqlCommand's default of 30
                // seconds governs.
                using (SqlConnection conn = new SqlConnection(strConnectionString))
                {
                    SqlCommand queryCommand = new SqlCommand(strQuery, conn);
                    queryCommand.Connection.Open();
                    // ExecuteNonQuery returns the rows affected. An UPDATE touching 3 rows gives 3
                    // and "TRUE"; one touching none gives 0 and "FALSE". Statements that report no
                    // row count, or a script run with SET NOCOUNT ON, return -1 and also yield
                    // "FALSE".
                    intStatus = queryCommand.ExecuteNonQuery();
                    if (intStatus > 0)
                        isTrueOrFalse = "TRUE";
                    else
                        isTrueOrFalse = "FALSE";
                }

                return isTrueOrFalse;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
        #endregion Main Window

        #region Entity

        /// <summary>
        /// Gets the entity data.
        /// </summary>
        /// <returns>The EntityData</returns>
        public DataSet GetEntityData()
        {
            try
            {
                // Runs USP_AC_GET_UDFENTITYDATA and returns the whole DataSet, with the first
                // result set named ENTITYDETAILS.
                string strSPName = "USP_AC_GET_UDFENTITYDATA";
                DbCommand queryCommand = Database.GetStoredProcCommand(strSPName);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsList = new DataSet("ENTITYDETAILS");
                Database.LoadDataSet(queryCommand, dsList, "ENTITYDETAILS");

                return dsList;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion Entity

        #region System

        /// <summary>
        /// Gets the system data source.
        /// </summary>
        /// <returns>The XML element</returns>
        public XElement GetSystemDataSource()
        {
            // The namespace comes from the AppDataUri app setting, trimmed. When the setting is
            // absent the string stays empty and XNamespace turns "" into the empty namespace, so
            // the elements are built without one.
            string strAppDataUri = "";
            if (ConfigurationManager.AppSettings["AppDataUri"] != null)
            { strAppDataUri = ConfigurationManager.AppSettings["AppDataUri"].Trim(); }

            XNamespace ns = strAppDataUri;
            // Builds the fixed skeleton ROOT, SYSTEMLIST, SYSTEM, DISTRIBUTIONID, nested in that
            // order, all in the same namespace, with an empty DISTRIBUTIONID. GetSystemData
            // accepts any XElement; given this one, it strips the namespace declaration before
            // sending the text on.
            XElement xeCategoryData = new XElement(ns + "ROOT",
                                                    new XElement(ns + "SYSTEMLIST",
                                                        new XElement(ns + "SYSTEM",
                                                            new XElement(ns + "DISTRIBUTIONID"))));

            return xeCategoryData;
        }

        /// <summary>
        /// Gets the system data.
        /// </summary>
        /// <param name="xeCategoryData">The xe category data.</param>
        /// <returns>The DataSet</returns>
        public DataSet GetSystemData(XElement xeCategoryData)
        {
            try
            {
                // Must read the same AppDataUri as GetSystemDataSource. If the values differ,
                // ClearAppDataUri will not find the declaration and the namespace stays in the
                // text sent to the procedure.
                string strAppDataUri = "";
                if (ConfigurationManager.AppSettings["AppDataUri"] != null)
                { strAppDataUri = ConfigurationManager.AppSettings["AppDataUri"].Trim(); }

                // ToString produces formatted XML text, and Trim drops outer whitespace.
                // ClearAppDataUri then removes the namespace declarations, so
                // USP_AC_GET_SysSettings sees unqualified element names. A null xeCategoryData
                // throws NullReferenceException here.
                string xmlString = ClearAppDataUri(xeCategoryData.ToString().Trim(), strAppDataUri);
                string sPName = "USP_AC_GET_SysSettings";
                string instanceKey = AppInstanceKey;
                // Chooses which configured database to use: AppInstanceKey from BaseData when it
                // is not blank, otherwise the defaultDatabase of the Enterprise Library
                // dataConfiguration section. If that section is missing, the cast yields null and
                // reading DefaultDatabase throws.
                if (string.IsNullOrWhiteSpace(instanceKey))
                {
                    DatabaseSettings dbSettings = (DatabaseSettings)ConfigurationManager.GetSection("dataConfiguration");
                    instanceKey = dbSettings.DefaultDatabase;
                }

                // Creates a new Database for that key instead of using the inherited Database
                // property, so this command can target a different connection from the other
                // methods. No CommandTimeout is set on it.
                Database objDB = DatabaseFactory.CreateDatabase(instanceKey);
                DbCommand queryCommand = objDB.GetStoredProcCommand(sPName);
                objDB.AddInParameter(queryCommand, "@aXmlString", DbType.String, xmlString);

                DbDataAdapter objAdapter = objDB.GetDataAdapter();
                objAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
                DataSet dsList = new DataSet("SYSTEMLIST");
                // The first result set lands in a table named SYSTEM inside a DataSet named
                // SYSTEMLIST.
                objDB.LoadDataSet(queryCommand, dsList, "SYSTEM");

                return dsList;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Clears the application data URI.
        /// </summary>
        /// <param name="strEntity">The string entity.</param>
        /// <param name="AppDataUri">The application data URI.</param>
        /// <returns>The AppDataUri</returns>
        public string ClearAppDataUri(string strEntity, string AppDataUri)
        {
            // Removes the declaration for the given namespace by plain text replacement. This
            // matches only the exact form with a leading space and double quotes, which is the
            // form XElement.ToString writes. For example, with AppDataUri ns1, an opening ROOT
            // element carrying xmlns="ns1" loses that attribute. Prefixed declarations such as
            // xmlns:p are left in place, and a null strEntity throws NullReferenceException.
            strEntity = strEntity.Replace(string.Format(" xmlns=\"{0}\"", AppDataUri), string.Empty);
            // Also removes empty default-namespace declarations, which appear on child elements in
            // no namespace under a parent that has one. When AppDataUri is empty, the previous
            // line has already removed the same text.
            strEntity = strEntity.Replace(" xmlns=\"\"", string.Empty);
            return strEntity;
        }

        #endregion System

        #region CustomEntity

        /// <summary>
        /// Saves the assembly.
        /// </summary>
        /// <param name="intAssemblyId">The int assembly identifier.</param>
        /// <param name="bytesCustomEntity">The bytes custom entity.</param>
        /// <param name="strCsCode">The string cs code.</param>
        public void SaveAssembly(string intAssemblyId, byte[] bytesCustomEntity, string strCsCode)
        {
            try
            {
                // This opens its own SqlConnection on the "VUE" connection string instead of using
                // the configured Database. The connection is disposed when the try block is left,
                // whether ExecuteNonQuery succeeds or throws.
                using SqlConnection conn = new SqlConnection(ConfigurationManager.ConnectionStrings["VUE"].ToString());
                // The command gets its connection after the connection is opened. That is valid
                // because nothing runs until ExecuteNonQuery.
                SqlCommand sqlCommand = new SqlCommand();
                conn.Open();
                sqlCommand.Connection = conn;
                sqlCommand.CommandText = "USP_AC_SAVE_CUSTOMENTITY";
                sqlCommand.CommandType = CommandType.StoredProcedure;
                // AddWithValue infers the parameter type from the string argument, so the assembly
                // id is sent as text exactly as passed.
                sqlCommand.Parameters.AddWithValue("@pAssemblyId", intAssemblyId);
                // The VarBinary size is set to the array length, so the whole array is sent; for
                // example, a 2048-byte array gives size 2048. A null array throws
                // NullReferenceException at Length before anything executes.
                sqlCommand.Parameters.Add("@pCompiledCode", SqlDbType.VarBinary, bytesCustomEntity.Length).Value = bytesCustomEntity;
                // The source code goes in as SqlDbType.Text sized to its character count. A null
                // strCsCode throws here in the same way.
                sqlCommand.Parameters.Add("@aCSCode", SqlDbType.Text, strCsCode.Length).Value = strCsCode;
                // No result or output value is read. Success means only that the procedure
                // completed without raising an error.
                sqlCommand.ExecuteNonQuery();
                conn.Close();
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves the entity class.
        /// </summary>
        /// <param name="strXml">The string XML.</param>
        public void SaveEntityClass(string strXml)
        {
            // Sends strXml to USP_AC_SAVE_ENTITYCLASS as it is, with no serialization and no reply
            // read back.
            string strCommandText = "USP_AC_SAVE_ENTITYCLASS";
            DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);

            queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
            // An input-only parameter, so nothing the procedure writes to @aXmlString is returned
            // to the caller.
            Database.AddParameter(queryCommand, "@aXmlString", DbType.String, ParameterDirection.Input, strXml, DataRowVersion.Current, strXml);

            DbConnection conn = null;
            DbTransaction trans = null;
            try
            {
                using (conn = Database.CreateConnection())
                {
                    conn.Open();
                    trans = conn.BeginTransaction();

                    Database.ExecuteNonQuery(queryCommand);
                }
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion CustomEntity
        #region Refresh Library

        /// <summary>
        /// Gets the refresh library environment details.
        /// </summary>
        /// <param name="windowsProjectInfo">The windows project information.</param>
        /// <returns>The Data Table with Environment Details</returns>
        public DataTable GetRefreshLibEnvDetails(WindowsProjectInfo windowsProjectInfo)
        {
            try
            {
                // Loads environment and server details for refreshing libraries through
                // pDMRg_WindowsRefreshLibEnvServerDetails.
                string windowsProjectAsString = BaseData.SqlSerializeEntity(windowsProjectInfo);
                string strCommandText = "pDMRg_WindowsRefreshLibEnvServerDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                Database.AddInParameter(queryCommand, "@aXml", DbType.String, windowsProjectAsString);
                DataSet dsDetails = new DataSet("ENVIRONMENTDETAILS");
                Database.LoadDataSet(queryCommand, dsDetails, "ENVIRONMENTDETAILS");
                // Returns the first result set as ENVIRONMENTDETAILS, or null if no table by that
                // name exists.
                return dsDetails.Tables["ENVIRONMENTDETAILS"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion Refresh Library

        #region PowerScribe

        /// <summary>
        /// Gets the power scribe specific changes.
        /// </summary>
        /// <param name="IMPLName">Name of the impl.</param>
        /// <returns>The PowerScribe Specific Changes</returns>
        public DataTable GetPSspecificChangesFromBaseline(string IMPLName)
        {
            try
            {
                // Returns the object changes that pDMRg_IMPL_ObjectChanges reports for one
                // IMPLName. All comparison logic lives in the procedure.
                string strCommandText = "pDMRg_IMPL_ObjectChanges";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsDetails = new DataSet("PSSPECIFICCHANGES");
                // IMPLName is sent as text exactly as given, after the DataSet is created and
                // before LoadDataSet runs.
                Database.AddInParameter(queryCommand, "@aImplName", DbType.String, IMPLName);
                Database.LoadDataSet(queryCommand, dsDetails, "PSSPECIFICCHANGES");
                return dsDetails.Tables["PSSPECIFICCHANGES"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Get BaselineScriptLog

        /// <summary>
        /// Gets the baseline script log details.
        /// </summary>
        /// <param name="baselineVersionName">Name of the baseline version.</param>
        /// <returns>
        /// The Baseline Script Log Details
        /// </returns>
        public DataTable GetBaselineScriptLogDetails(string baselineVersionName)
        {
            try
            {
                // Returns the log rows that pDMRg_BaselineScriptLogDetails selects for one
                // baseline version name.
                string strCommandText = "pDMRg_BaselineScriptLogDetails";
                DbCommand queryCommand = Database.GetStoredProcCommand(strCommandText);
                queryCommand.CommandTimeout = DATABASE_CONNECTION_TIMEOUT;
                DataSet dsDetails = new DataSet("BASELINESCRIPTLOG");
                // The version name is passed unchanged as @aBaselineScriptVersion. Any matching or
                // filtering happens in the procedure.
                Database.AddInParameter(queryCommand, "@aBaselineScriptVersion", DbType.String, baselineVersionName);
                Database.LoadDataSet(queryCommand, dsDetails, "BASELINESCRIPTLOG");
                return dsDetails.Tables["BASELINESCRIPTLOG"];
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        #endregion Get BaselineScriptLog

    }
}
