-- Tables and stored procedures of the Deployment Manager, for MariaDB. Loading this file again
-- recreates every object (and empties the tables). Entities arrive as XML in aXml; each value is read
-- with fXmlValue. A save returns the id as the first column of its one row (an id of 0 inserts); a
-- delete leaves a short message in aXml.

CREATE OR REPLACE TABLE Project (
  ProjectId INT AUTO_INCREMENT PRIMARY KEY,
  ProjectName VARCHAR(200),
  Description VARCHAR(1000));

CREATE OR REPLACE TABLE Environment (
  EnvironmentId INT AUTO_INCREMENT PRIMARY KEY,
  EnvironmentName VARCHAR(200),
  Description VARCHAR(1000));

CREATE OR REPLACE TABLE Lookup (
  LookupId INT AUTO_INCREMENT PRIMARY KEY,
  Category VARCHAR(100),
  LookupName VARCHAR(200));

INSERT INTO Lookup (Category, LookupName) VALUES
  ('ServerType', 'Web Server'), ('ServerType', 'Application Server'),
  ('ServerType', 'Database Server'), ('ServerType', 'Report Server');

CREATE OR REPLACE TABLE Server (
  ServerId INT AUTO_INCREMENT PRIMARY KEY,
  ServerName VARCHAR(200),
  ServerTypeId INT,
  EnvironmentId INT);

CREATE OR REPLACE TABLE ProjectRelease (
  ReleaseId INT AUTO_INCREMENT PRIMARY KEY,
  ProjectId INT,
  VersionNumber VARCHAR(50));

-- SettingTypeName is one of the eleven types the data layer maps ("App pool", "Virtual Directory", ...).
CREATE OR REPLACE TABLE ServerSetting (
  SettingId INT AUTO_INCREMENT PRIMARY KEY,
  ServerId INT,
  EnvironmentId INT,
  SettingTypeName VARCHAR(100),
  SettingName VARCHAR(200),
  SettingValue VARCHAR(2000),
  RefreshLibrary INT NOT NULL DEFAULT 0);

CREATE OR REPLACE TABLE ReleaseLog (
  LogId INT AUTO_INCREMENT PRIMARY KEY,
  ProjectId INT,
  EnvironmentId INT,
  ReleaseId INT,
  Status VARCHAR(50),
  FailureLog LONGTEXT,
  LoggedOn TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP);

CREATE OR REPLACE TABLE EmailSetting (
  EmailSettingId INT AUTO_INCREMENT PRIMARY KEY,
  SmtpServer VARCHAR(200),
  FromAddress VARCHAR(200),
  ToAddress VARCHAR(2000));

CREATE OR REPLACE TABLE EmailMessage (
  EmailId INT AUTO_INCREMENT PRIMARY KEY,
  MessageText LONGTEXT,
  MessageBody LONGTEXT);

-- Written by the scripts that DbSystemTableInsertUpdate runs.
CREATE OR REPLACE TABLE SysSettings (
  SettingId INT AUTO_INCREMENT PRIMARY KEY,
  DistributionId INT,
  SettingName VARCHAR(200),
  SettingValue VARCHAR(2000));

CREATE OR REPLACE TABLE CustomEntity (
  AssemblyId VARCHAR(50) PRIMARY KEY,
  CompiledCode LONGBLOB,
  CSCode LONGTEXT);

CREATE OR REPLACE TABLE EntityClass (
  EntityName VARCHAR(200) PRIMARY KEY,
  EntityXml LONGTEXT);

CREATE OR REPLACE TABLE UdfEntity (
  EntityId INT AUTO_INCREMENT PRIMARY KEY,
  EntityName VARCHAR(200),
  Description VARCHAR(1000));

-- SettingName names a row of SysSettings.
CREATE OR REPLACE TABLE SupportRuleSetting (
  SupportRuleSettingId INT AUTO_INCREMENT PRIMARY KEY,
  ProjectId INT,
  SettingName VARCHAR(200));

-- Category is 'Support rule' or 'Application files'.
CREATE OR REPLACE TABLE Precheck (
  PrecheckId INT AUTO_INCREMENT PRIMARY KEY,
  ProjectId INT,
  Category VARCHAR(50),
  PrecheckName VARCHAR(200));

CREATE OR REPLACE TABLE ObjectChange (
  ChangeId INT AUTO_INCREMENT PRIMARY KEY,
  ImplName VARCHAR(200),
  ObjectName VARCHAR(200),
  ChangeType VARCHAR(50));

CREATE OR REPLACE TABLE BaselineScriptLog (
  LogId INT AUTO_INCREMENT PRIMARY KEY,
  BaselineScriptVersion VARCHAR(50),
  ScriptName VARCHAR(200),
  Status VARCHAR(50));

DELIMITER //

-- The text of the element at pPath, with the five XML entities decoded; NULL when absent or empty.
CREATE OR REPLACE FUNCTION fXmlValue(pXml LONGTEXT, pPath VARCHAR(255)) RETURNS LONGTEXT DETERMINISTIC
RETURN NULLIF(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(pXml, pPath),
  '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&'), '')//

-- Projects
CREATE OR REPLACE PROCEDURE pDMRg_ProjectDetails()
SELECT ProjectId, ProjectName, Description FROM Project ORDER BY ProjectName//

CREATE OR REPLACE PROCEDURE pDMRg_ProjectEditDetails(aXml LONGTEXT)
SELECT ProjectId, ProjectName, Description FROM Project
WHERE ProjectId = fXmlValue(aXml, '/ProjectInfo/ProjectId')//

CREATE OR REPLACE PROCEDURE pDMRs_ProjectDetails(aXml LONGTEXT)
BEGIN
  DECLARE vId INT DEFAULT IFNULL(fXmlValue(aXml, '/ProjectInfo/ProjectId'), 0);
  DECLARE vName VARCHAR(200) DEFAULT fXmlValue(aXml, '/ProjectInfo/ProjectName');
  DECLARE vDescription VARCHAR(1000) DEFAULT fXmlValue(aXml, '/ProjectInfo/Description');
  IF vId = 0 THEN
    INSERT INTO Project (ProjectName, Description) VALUES (vName, vDescription);
    SET vId = LAST_INSERT_ID();
  ELSE
    UPDATE Project SET ProjectName = vName, Description = vDescription WHERE ProjectId = vId;
  END IF;
  SELECT vId AS ProjectId;
END//

CREATE OR REPLACE PROCEDURE pDMRd_ProjectDetails(INOUT aXml LONGTEXT)
BEGIN
  DELETE FROM Project WHERE ProjectId = fXmlValue(aXml, '/ProjectInfo/ProjectId');
  SET aXml = IF(ROW_COUNT() > 0, 'Project deleted.', 'Project not found.');
END//

-- Environments
CREATE OR REPLACE PROCEDURE pDMRg_EnvironmentDetails()
SELECT EnvironmentId, EnvironmentName, Description FROM Environment ORDER BY EnvironmentName//

CREATE OR REPLACE PROCEDURE pDMRg_EnvironmentEditDetails(aXml LONGTEXT)
SELECT EnvironmentId, EnvironmentName, Description FROM Environment
WHERE EnvironmentId = fXmlValue(aXml, '/EnvironmentInfo/EnvironmentId')//

CREATE OR REPLACE PROCEDURE pDMRs_EnvironmentDetails(aXml LONGTEXT)
BEGIN
  DECLARE vId INT DEFAULT IFNULL(fXmlValue(aXml, '/EnvironmentInfo/EnvironmentId'), 0);
  DECLARE vName VARCHAR(200) DEFAULT fXmlValue(aXml, '/EnvironmentInfo/EnvironmentName');
  DECLARE vDescription VARCHAR(1000) DEFAULT fXmlValue(aXml, '/EnvironmentInfo/Description');
  IF vId = 0 THEN
    INSERT INTO Environment (EnvironmentName, Description) VALUES (vName, vDescription);
    SET vId = LAST_INSERT_ID();
  ELSE
    UPDATE Environment SET EnvironmentName = vName, Description = vDescription WHERE EnvironmentId = vId;
  END IF;
  SELECT vId AS EnvironmentId;
END//

CREATE OR REPLACE PROCEDURE pDMRd_EnvironmentDetails(INOUT aXml LONGTEXT)
BEGIN
  DELETE FROM Environment WHERE EnvironmentId = fXmlValue(aXml, '/EnvironmentInfo/EnvironmentId');
  SET aXml = IF(ROW_COUNT() > 0, 'Environment deleted.', 'Environment not found.');
END//

-- Servers
CREATE OR REPLACE PROCEDURE pDMRg_Common(pCATEGORY VARCHAR(100))
SELECT LookupId, LookupName FROM Lookup WHERE Category = pCATEGORY ORDER BY LookupId//

CREATE OR REPLACE PROCEDURE pDMRg_ServerAndReleasesDetails()
BEGIN
  SELECT s.ServerId, s.ServerName, s.ServerTypeId, l.LookupName AS ServerTypeName, s.EnvironmentId, e.EnvironmentName
  FROM Server s LEFT JOIN Lookup l ON l.LookupId = s.ServerTypeId LEFT JOIN Environment e ON e.EnvironmentId = s.EnvironmentId
  ORDER BY s.ServerName;
  SELECT r.ReleaseId, r.ProjectId, p.ProjectName, r.VersionNumber
  FROM ProjectRelease r LEFT JOIN Project p ON p.ProjectId = r.ProjectId ORDER BY r.ReleaseId;
END//

CREATE OR REPLACE PROCEDURE pDMRg_ServerEditDetails(aXml LONGTEXT)
SELECT ServerId, ServerName, ServerTypeId, EnvironmentId FROM Server
WHERE ServerId = fXmlValue(aXml, '/ServerInfo/ServerId')//

CREATE OR REPLACE PROCEDURE pDMRs_ServerDetails(aXml LONGTEXT)
BEGIN
  DECLARE vId INT DEFAULT IFNULL(fXmlValue(aXml, '/ServerInfo/ServerId'), 0);
  DECLARE vName VARCHAR(200) DEFAULT fXmlValue(aXml, '/ServerInfo/ServerName');
  DECLARE vTypeId INT DEFAULT fXmlValue(aXml, '/ServerInfo/ServerTypeId');
  DECLARE vEnvironmentId INT DEFAULT fXmlValue(aXml, '/ServerInfo/EnvironmentId');
  IF vId = 0 THEN
    INSERT INTO Server (ServerName, ServerTypeId, EnvironmentId) VALUES (vName, vTypeId, vEnvironmentId);
    SET vId = LAST_INSERT_ID();
  ELSE
    UPDATE Server SET ServerName = vName, ServerTypeId = vTypeId, EnvironmentId = vEnvironmentId WHERE ServerId = vId;
  END IF;
  SELECT vId AS ServerId;
END//

CREATE OR REPLACE PROCEDURE pDMRd_ServerDetails(INOUT aXml LONGTEXT)
BEGIN
  DELETE FROM Server WHERE ServerId = fXmlValue(aXml, '/ServerInfo/ServerId');
  SET aXml = IF(ROW_COUNT() > 0, 'Server deleted.', 'Server not found.');
END//

-- Releases
CREATE OR REPLACE PROCEDURE pDMRg_ReleaseEditDetails(aXml LONGTEXT)
SELECT ReleaseId, ProjectId, VersionNumber FROM ProjectRelease
WHERE ReleaseId = fXmlValue(aXml, '/ReleaseInfo/ReleaseId')//

-- The version of the same project's release saved before this one (before any, for a new release).
CREATE OR REPLACE PROCEDURE pDMRg_PreviousReleaseVersion(aXml LONGTEXT)
BEGIN
  DECLARE vId INT DEFAULT IFNULL(fXmlValue(aXml, '/ReleaseInfo/ReleaseId'), 0);
  SELECT VersionNumber AS PREVIOUSVERSIONNUMBER FROM ProjectRelease
  WHERE ProjectId = fXmlValue(aXml, '/ReleaseInfo/ProjectId') AND (vId = 0 OR ReleaseId < vId)
  ORDER BY ReleaseId DESC LIMIT 1;
END//

CREATE OR REPLACE PROCEDURE pDMRs_ReleaseDetails(aXml LONGTEXT)
BEGIN
  DECLARE vId INT DEFAULT IFNULL(fXmlValue(aXml, '/ReleaseInfo/ReleaseId'), 0);
  DECLARE vProjectId INT DEFAULT fXmlValue(aXml, '/ReleaseInfo/ProjectId');
  DECLARE vVersion VARCHAR(50) DEFAULT fXmlValue(aXml, '/ReleaseInfo/VersionNumber');
  IF vId = 0 THEN
    INSERT INTO ProjectRelease (ProjectId, VersionNumber) VALUES (vProjectId, vVersion);
    SET vId = LAST_INSERT_ID();
  ELSE
    UPDATE ProjectRelease SET ProjectId = vProjectId, VersionNumber = vVersion WHERE ReleaseId = vId;
  END IF;
  SELECT vId AS ReleaseId;
END//

CREATE OR REPLACE PROCEDURE pDMRd_ReleaseDetails(INOUT aXml LONGTEXT)
BEGIN
  DELETE FROM ProjectRelease WHERE ReleaseId = fXmlValue(aXml, '/ReleaseInfo/ReleaseId');
  SET aXml = IF(ROW_COUNT() > 0, 'Release deleted.', 'Release not found.');
END//

-- Server deployment settings
CREATE OR REPLACE PROCEDURE pDMRg_ServerDeploymentSettings(pSERVERID INT, pEnvironmentID INT)
SELECT SettingId, ServerId, EnvironmentId, SettingTypeName AS SETTINGTYPENAME, SettingName, SettingValue, RefreshLibrary
FROM ServerSetting WHERE ServerId = pSERVERID AND EnvironmentId = pEnvironmentID ORDER BY SettingId//

CREATE OR REPLACE PROCEDURE pDMRg_ServerDeploymentSettingEditDetails(aXml LONGTEXT)
SELECT SettingId, ServerId, EnvironmentId, SettingTypeName AS SETTINGTYPENAME, SettingName, SettingValue, RefreshLibrary
FROM ServerSetting WHERE SettingId = fXmlValue(aXml, '/ServerSettingInfo/SettingId')//

CREATE OR REPLACE PROCEDURE pDMRs_DeploymentServerSettings(aXml LONGTEXT)
BEGIN
  DECLARE vId INT DEFAULT IFNULL(fXmlValue(aXml, '/ServerSettingInfo/SettingId'), 0);
  DECLARE vServerId INT DEFAULT fXmlValue(aXml, '/ServerSettingInfo/ServerId');
  DECLARE vEnvironmentId INT DEFAULT fXmlValue(aXml, '/ServerSettingInfo/EnvironmentId');
  DECLARE vType VARCHAR(100) DEFAULT fXmlValue(aXml, '/ServerSettingInfo/SettingTypeName');
  DECLARE vName VARCHAR(200) DEFAULT fXmlValue(aXml, '/ServerSettingInfo/SettingName');
  DECLARE vValue VARCHAR(2000) DEFAULT fXmlValue(aXml, '/ServerSettingInfo/SettingValue');
  DECLARE vRefresh INT DEFAULT IFNULL(fXmlValue(aXml, '/ServerSettingInfo/RefreshLibrary'), 0);
  IF vId = 0 THEN
    INSERT INTO ServerSetting (ServerId, EnvironmentId, SettingTypeName, SettingName, SettingValue, RefreshLibrary)
    VALUES (vServerId, vEnvironmentId, vType, vName, vValue, vRefresh);
    SET vId = LAST_INSERT_ID();
  ELSE
    UPDATE ServerSetting SET ServerId = vServerId, EnvironmentId = vEnvironmentId, SettingTypeName = vType,
      SettingName = vName, SettingValue = vValue, RefreshLibrary = vRefresh WHERE SettingId = vId;
  END IF;
  SELECT vId AS SettingId;
END//

CREATE OR REPLACE PROCEDURE pDMRd_ServerDeploymentSettings(INOUT aXml LONGTEXT)
BEGIN
  DELETE FROM ServerSetting WHERE SettingId = fXmlValue(aXml, '/ServerSettingInfo/SettingId');
  SET aXml = IF(ROW_COUNT() > 0, 'Setting deleted.', 'Setting not found.');
END//

-- The "App pool" settings of other servers whose name the given server lacks.
CREATE OR REPLACE PROCEDURE pDMRg_AppPools(aXml LONGTEXT)
BEGIN
  DECLARE vServerId INT DEFAULT fXmlValue(aXml, '/ServerSettingInfo/ServerId');
  SELECT SettingId, ServerId, SettingName, SettingValue FROM ServerSetting
  WHERE SettingTypeName = 'App pool' AND ServerId <> vServerId
    AND SettingName NOT IN (SELECT SettingName FROM ServerSetting WHERE SettingTypeName = 'App pool' AND ServerId = vServerId)
  ORDER BY SettingId;
END//

CREATE OR REPLACE PROCEDURE pDMRg_GetServers(pEnvironmentID INT)
SELECT ServerId, ServerName, ServerTypeId, EnvironmentId FROM Server
WHERE NOT EnvironmentId <=> pEnvironmentID ORDER BY ServerName//

-- Release applied status
CREATE OR REPLACE PROCEDURE pDMRg_ReleaseAppliedStaus(aXml LONGTEXT)
SELECT LogId, EnvironmentId, Status, FailureLog, LoggedOn FROM ReleaseLog
WHERE ReleaseId = fXmlValue(aXml, '/ReleaseInfo/ReleaseId') ORDER BY LogId//

-- E-mail settings
CREATE OR REPLACE PROCEDURE pDMRg_EmailSettingDetails(aXml LONGTEXT)
SELECT EmailSettingId, SmtpServer, FromAddress, ToAddress FROM EmailSetting
WHERE EmailSettingId = fXmlValue(aXml, '/EmailDetailsInfo/EmailSettingId')//

CREATE OR REPLACE PROCEDURE pDMRs_EmailSettingDetails(aXml LONGTEXT)
BEGIN
  DECLARE vId INT DEFAULT IFNULL(fXmlValue(aXml, '/EmailDetailsInfo/EmailSettingId'), 0);
  DECLARE vSmtp VARCHAR(200) DEFAULT fXmlValue(aXml, '/EmailDetailsInfo/SmtpServer');
  DECLARE vFrom VARCHAR(200) DEFAULT fXmlValue(aXml, '/EmailDetailsInfo/FromAddress');
  DECLARE vTo VARCHAR(2000) DEFAULT fXmlValue(aXml, '/EmailDetailsInfo/ToAddress');
  IF vId = 0 THEN
    INSERT INTO EmailSetting (SmtpServer, FromAddress, ToAddress) VALUES (vSmtp, vFrom, vTo);
    SET vId = LAST_INSERT_ID();
  ELSE
    UPDATE EmailSetting SET SmtpServer = vSmtp, FromAddress = vFrom, ToAddress = vTo WHERE EmailSettingId = vId;
  END IF;
  SELECT vId AS EmailSettingId;
END//

-- Tree view: each project with its releases, each environment with its servers.
CREATE OR REPLACE PROCEDURE pDMRg_WebTreeBindingData()
SELECT CONCAT('P', ProjectId) AS NodeId, NULL AS ParentId, ProjectName AS NodeText FROM Project
UNION ALL SELECT CONCAT('R', ReleaseId), CONCAT('P', ProjectId), VersionNumber FROM ProjectRelease
UNION ALL SELECT CONCAT('E', EnvironmentId), NULL, EnvironmentName FROM Environment
UNION ALL SELECT CONCAT('S', ServerId), CONCAT('E', EnvironmentId), ServerName FROM Server//

-- Deployment run: a WindowsProjectInfo names the project, the environment and the release.
CREATE OR REPLACE PROCEDURE pDMRg_WindowsProjectDetails(aXml LONGTEXT)
SELECT ProjectId, ProjectName, Description FROM Project
WHERE ProjectId = fXmlValue(aXml, '/WindowsProjectInfo/ProjectId')//

-- The project's support-rule settings, its support-rule prechecks, its prechecks for application files.
CREATE OR REPLACE PROCEDURE pDMRg_WindowsSupportRules(aXml LONGTEXT)
BEGIN
  DECLARE vProjectId INT DEFAULT fXmlValue(aXml, '/WindowsProjectInfo/ProjectId');
  SELECT SupportRuleSettingId, ProjectId, SettingName FROM SupportRuleSetting WHERE ProjectId = vProjectId ORDER BY SupportRuleSettingId;
  SELECT PrecheckId, ProjectId, PrecheckName FROM Precheck WHERE ProjectId = vProjectId AND Category = 'Support rule' ORDER BY PrecheckId;
  SELECT PrecheckId, ProjectId, PrecheckName FROM Precheck WHERE ProjectId = vProjectId AND Category = 'Application files' ORDER BY PrecheckId;
END//

CREATE OR REPLACE PROCEDURE pDMRg_WindowsProjectReleases(aXml LONGTEXT)
SELECT ReleaseId, ProjectId, VersionNumber FROM ProjectRelease
WHERE ProjectId = fXmlValue(aXml, '/WindowsProjectInfo/ProjectId') ORDER BY ReleaseId//

CREATE OR REPLACE PROCEDURE pDMRg_WindowsDeploymentSettingDetails(aXml LONGTEXT)
SELECT ss.SettingId, ss.ServerId, s.ServerName, ss.SettingTypeName AS SETTINGTYPENAME, ss.SettingName, ss.SettingValue, ss.RefreshLibrary
FROM ServerSetting ss JOIN Server s ON s.ServerId = ss.ServerId
WHERE s.EnvironmentId = fXmlValue(aXml, '/WindowsProjectInfo/EnvironmentId') ORDER BY ss.SettingId//

CREATE OR REPLACE PROCEDURE pDMRg_WindowsDeploymentSystemSettings(aXml LONGTEXT)
SELECT SettingId, DistributionId, SettingName, SettingValue FROM SysSettings ORDER BY SettingId//

-- The project's releases with no successful run logged in the environment.
CREATE OR REPLACE PROCEDURE pDMRg_WindowsProjectReleasesToDeploy(aXml LONGTEXT)
BEGIN
  DECLARE vEnvironmentId INT DEFAULT fXmlValue(aXml, '/WindowsProjectInfo/EnvironmentId');
  SELECT r.ReleaseId, r.ProjectId, r.VersionNumber FROM ProjectRelease r
  WHERE r.ProjectId = fXmlValue(aXml, '/WindowsProjectInfo/ProjectId')
    AND NOT EXISTS (SELECT 1 FROM ReleaseLog l
                    WHERE l.ReleaseId = r.ReleaseId AND l.EnvironmentId = vEnvironmentId AND l.Status = 'Success')
  ORDER BY r.ReleaseId;
END//

CREATE OR REPLACE PROCEDURE pDMRg_WindowsSupportRulesSystemSettings(aXml LONGTEXT)
SELECT r.SupportRuleSettingId, r.SettingName, s.SettingValue
FROM SupportRuleSetting r LEFT JOIN SysSettings s ON s.SettingName = r.SettingName
WHERE r.ProjectId = fXmlValue(aXml, '/WindowsProjectInfo/ProjectId') ORDER BY r.SupportRuleSettingId//

CREATE OR REPLACE PROCEDURE pDMRg_WindowsPrechecks(aXml LONGTEXT)
SELECT PrecheckId, ProjectId, Category, PrecheckName FROM Precheck
WHERE ProjectId = fXmlValue(aXml, '/WindowsProjectInfo/ProjectId') ORDER BY PrecheckId//

CREATE OR REPLACE PROCEDURE pDMRg_WindowsDeploymentSettingRefreshLibraryDetails(aXml LONGTEXT)
SELECT ss.SettingId, ss.ServerId, s.ServerName, ss.SettingTypeName AS SETTINGTYPENAME, ss.SettingName, ss.SettingValue
FROM ServerSetting ss JOIN Server s ON s.ServerId = ss.ServerId
WHERE s.EnvironmentId = fXmlValue(aXml, '/WindowsProjectInfo/EnvironmentId') AND ss.RefreshLibrary <> 0 ORDER BY ss.SettingId//

-- The environments the project's releases were deployed to, and their servers.
CREATE OR REPLACE PROCEDURE pDMRg_WindowsRefreshLibEnvServerDetails(aXml LONGTEXT)
SELECT e.EnvironmentId, e.EnvironmentName, s.ServerId, s.ServerName
FROM Environment e JOIN Server s ON s.EnvironmentId = e.EnvironmentId
WHERE e.EnvironmentId IN (SELECT EnvironmentId FROM ReleaseLog WHERE ProjectId = fXmlValue(aXml, '/WindowsProjectInfo/ProjectId'))
ORDER BY e.EnvironmentId, s.ServerId//

CREATE OR REPLACE PROCEDURE pDMRs_WindowsInsertReleaseLog(INOUT aXml LONGTEXT)
BEGIN
  INSERT INTO ReleaseLog (ProjectId, EnvironmentId, ReleaseId, Status, FailureLog)
  VALUES (fXmlValue(aXml, '/WindowsProjectInfo/ProjectId'), fXmlValue(aXml, '/WindowsProjectInfo/EnvironmentId'),
          fXmlValue(aXml, '/WindowsProjectInfo/ReleaseId'), fXmlValue(aXml, '/WindowsProjectInfo/Status'),
          fXmlValue(aXml, '/WindowsProjectInfo/FailureLog'));
  SET aXml = LAST_INSERT_ID();
END//

-- aXml is a ServerSettingInfo of type "Endpoint Updates in Config" carrying the new address.
CREATE OR REPLACE PROCEDURE pDMRs_EndPointAddressDetail(INOUT aXml LONGTEXT)
BEGIN
  UPDATE ServerSetting SET SettingValue = fXmlValue(aXml, '/ServerSettingInfo/SettingValue')
  WHERE SettingId = fXmlValue(aXml, '/ServerSettingInfo/SettingId') AND SettingTypeName = 'Endpoint Updates in Config';
  SET aXml = IF(ROW_COUNT() > 0, 'TRUE', 'FALSE');
END//

CREATE OR REPLACE PROCEDURE pDMRs_EMail_Save_Message(EMailString LONGTEXT, EMailBody LONGTEXT)
BEGIN
  INSERT INTO EmailMessage (MessageText, MessageBody) VALUES (EMailString, EMailBody);
  SELECT LAST_INSERT_ID() AS EmailId;
END//

CREATE OR REPLACE PROCEDURE pDMRg_IMPL_ObjectChanges(aImplName VARCHAR(200))
SELECT ChangeId, ImplName, ObjectName, ChangeType FROM ObjectChange WHERE ImplName = aImplName ORDER BY ChangeId//

CREATE OR REPLACE PROCEDURE pDMRg_BaselineScriptLogDetails(aBaselineScriptVersion VARCHAR(50))
SELECT LogId, BaselineScriptVersion, ScriptName, Status FROM BaselineScriptLog
WHERE BaselineScriptVersion = aBaselineScriptVersion ORDER BY LogId//

-- System settings, user-defined entities and custom entities
-- The system settings of the DISTRIBUTIONID that aXmlString names, all of them when it is empty.
CREATE OR REPLACE PROCEDURE USP_AC_GET_SysSettings(aXmlString LONGTEXT)
BEGIN
  DECLARE vDistributionId INT DEFAULT fXmlValue(aXmlString, '/ROOT/SYSTEMLIST/SYSTEM/DISTRIBUTIONID');
  SELECT SettingId, DistributionId, SettingName, SettingValue FROM SysSettings
  WHERE vDistributionId IS NULL OR DistributionId = vDistributionId ORDER BY SettingId;
END//

CREATE OR REPLACE PROCEDURE USP_AC_GET_UDFENTITYDATA()
SELECT EntityId, EntityName, Description FROM UdfEntity ORDER BY EntityId//

-- aXmlString: <ENTITYCLASS><ENTITYNAME>...</ENTITYNAME>...</ENTITYCLASS>, stored whole under its name.
CREATE OR REPLACE PROCEDURE USP_AC_SAVE_ENTITYCLASS(aXmlString LONGTEXT)
REPLACE INTO EntityClass (EntityName, EntityXml) VALUES (fXmlValue(aXmlString, '/ENTITYCLASS/ENTITYNAME'), aXmlString)//

CREATE OR REPLACE PROCEDURE USP_AC_SAVE_CUSTOMENTITY(pAssemblyId VARCHAR(50), pCompiledCode LONGBLOB, aCSCode LONGTEXT)
REPLACE INTO CustomEntity (AssemblyId, CompiledCode, CSCode) VALUES (pAssemblyId, pCompiledCode, aCSCode)//

DELIMITER ;
