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

-- System settings and custom entities
CREATE OR REPLACE PROCEDURE USP_AC_SAVE_CUSTOMENTITY(pAssemblyId VARCHAR(50), pCompiledCode LONGBLOB, aCSCode LONGTEXT)
REPLACE INTO CustomEntity (AssemblyId, CompiledCode, CSCode) VALUES (pAssemblyId, pCompiledCode, aCSCode)//

DELIMITER ;
