-- Stand-in for the LabTech host's own database (`labtech`). The real host creates and owns these
-- tables; this file only holds the tables and columns the plug-in reads or writes, with the keys its
-- ON DUPLICATE KEY / REPLACE / SelectOne look-ups need, and the host's own rows it expects to find.
-- The plug-in's tables (plugin_belnetia3_*) are not here: the plug-in creates them at start-up.
-- Table names are lower case; the code spells some of them in mixed case (Agents, AlertTemplate,
-- PendingScripts, Plugins), so the server needs lower_case_table_names=1, as on the host's Windows MySQL.
-- Load into an empty database; every table is dropped and created again, so reloading is safe.

DROP TABLE IF EXISTS `clients`;
CREATE TABLE `clients` (
  `ClientID` int(11) NOT NULL AUTO_INCREMENT,
  `Name` varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (`ClientID`)
);

DROP TABLE IF EXISTS `locations`;
CREATE TABLE `locations` (
  `LocationID` int(11) NOT NULL AUTO_INCREMENT,
  `ClientID` int(11) NOT NULL DEFAULT 0,
  `Name` varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (`LocationID`)
);

DROP TABLE IF EXISTS `computers`;
CREATE TABLE `computers` (
  `ComputerID` int(11) NOT NULL AUTO_INCREMENT,
  `ClientID` int(11) NOT NULL DEFAULT 0,
  `LocationID` int(11) NOT NULL DEFAULT 0,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `Domain` varchar(255) NOT NULL DEFAULT '',
  `UserName` varchar(255) NOT NULL DEFAULT '',
  `OS` varchar(255) NOT NULL DEFAULT '',
  PRIMARY KEY (`ComputerID`)
);

DROP TABLE IF EXISTS `software`;
CREATE TABLE `software` (
  `ComputerID` int(11) NOT NULL,
  `Name` varchar(255) NOT NULL DEFAULT '',
  KEY (`ComputerID`)
);

DROP TABLE IF EXISTS `processes`;
CREATE TABLE `processes` (
  `ComputerID` int(11) NOT NULL,
  `Name` varchar(255) NOT NULL DEFAULT '',
  KEY (`ComputerID`)
);

DROP TABLE IF EXISTS `services`;
CREATE TABLE `services` (
  `ComputerID` int(11) NOT NULL,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `State` varchar(50) NOT NULL DEFAULT '',
  KEY (`ComputerID`)
);

-- Monitors (internal monitors are rows of agents; MonitorManager writes every AgentUpdate column).
DROP TABLE IF EXISTS `agents`;
CREATE TABLE `agents` (
  `AgentID` int(11) NOT NULL AUTO_INCREMENT,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `LocID` int(11) NOT NULL DEFAULT 0,
  `ClientID` int(11) NOT NULL DEFAULT 0,
  `ComputerID` int(11) NOT NULL DEFAULT 0,
  `DriveID` varchar(255) NOT NULL DEFAULT '',
  `CheckAction` int(11) NOT NULL DEFAULT 0,
  `AlertAction` int(11) NOT NULL DEFAULT 0,
  `AlertMessage` text NULL,
  `ContactID` int(11) NOT NULL DEFAULT 0,
  `interval` int(11) NOT NULL DEFAULT 0,
  `Where` varchar(255) NOT NULL DEFAULT '',
  `What` text NULL,
  `DataOut` text NULL,
  `Comparor` int(11) NOT NULL DEFAULT 0,
  `DataIn` text NULL,
  `LastScan` datetime NULL,
  `LastFailed` datetime NULL,
  `FailCount` int(11) NOT NULL DEFAULT 0,
  `IDField` varchar(255) NOT NULL DEFAULT '',
  `AlertStyle` int(11) NOT NULL DEFAULT 0,
  `Changed` int(11) NOT NULL DEFAULT 0,
  `Last_Date` datetime NULL,
  `Last_User` varchar(255) NOT NULL DEFAULT '',
  `ReportCategory` int(11) NOT NULL DEFAULT 0,
  `TicketCategory` int(11) NOT NULL DEFAULT 0,
  `Flags` int(11) NOT NULL DEFAULT 0,
  `GUID` varchar(50) NULL,
  `AgentDefaultGUID` varchar(50) NULL,
  `WarningCount` int(11) NOT NULL DEFAULT 0,
  `DeviceId` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`AgentID`)
);

DROP TABLE IF EXISTS `databasealerts`;
CREATE TABLE `databasealerts` (
  `AgentID` int(11) NOT NULL,
  KEY (`AgentID`)
);

DROP TABLE IF EXISTS `alerttemplate`;
CREATE TABLE `alerttemplate` (
  `AlertActionID` int(11) NOT NULL AUTO_INCREMENT,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `Comment` text NULL,
  `Last_User` varchar(255) NOT NULL DEFAULT '',
  `Last_Date` datetime NULL,
  `Permission` varchar(255) NOT NULL DEFAULT '',
  `EditPermission` varchar(255) NOT NULL DEFAULT '',
  `GUID` varchar(50) NULL,
  PRIMARY KEY (`AlertActionID`)
);

DROP TABLE IF EXISTS `alerttemplates`;
CREATE TABLE `alerttemplates` (
  `AlertID` int(11) NOT NULL AUTO_INCREMENT,
  `AlertActionID` int(11) NOT NULL DEFAULT 0,
  `DayOfWeek` int(11) NOT NULL DEFAULT 0,
  `TimeStart` time NOT NULL DEFAULT '00:00:00',
  `TimeEnd` time NOT NULL DEFAULT '23:59:00',
  `AlertAction` int(11) NOT NULL DEFAULT 0,
  `ContactID` int(11) NOT NULL DEFAULT 0,
  `UserID` int(11) NOT NULL DEFAULT 0,
  `ScriptID` int(11) NOT NULL DEFAULT 0,
  `Message` text NULL,
  `Trump` int(11) NOT NULL DEFAULT 0,
  `GUID` varchar(50) NULL,
  `WarningAction` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`AlertID`)
);

-- Groups, their remote monitors, searches and search folders.
DROP TABLE IF EXISTS `mastergroups`;
CREATE TABLE `mastergroups` (
  `GroupID` int(11) NOT NULL AUTO_INCREMENT,
  `ParentID` int(11) NOT NULL DEFAULT 0,
  `Parents` varchar(255) NOT NULL DEFAULT '',
  `Children` varchar(255) NOT NULL DEFAULT '',
  `depth` int(11) NOT NULL DEFAULT 0,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `FullName` varchar(255) NOT NULL DEFAULT '',
  `Permissions` int(11) NOT NULL DEFAULT 0,
  `Template` int(11) NOT NULL DEFAULT 0,
  `AutoJoinScript` int(11) NOT NULL DEFAULT 0,
  `Master` int(11) NOT NULL DEFAULT 0,
  `LimitToParent` int(11) NOT NULL DEFAULT 0,
  `Control` int(11) NOT NULL DEFAULT 0,
  `ControlID` int(11) NOT NULL DEFAULT 0,
  `Notes` text NULL,
  `MaintenanceID` int(11) NOT NULL DEFAULT 0,
  `MaintWindowApplied` datetime NULL,
  `GroupType` int(11) NOT NULL DEFAULT 0,
  `Priority` int(11) NOT NULL DEFAULT 0,
  `GUID` varchar(50) NULL,
  `AssetID` int(11) NULL,
  `NetworkPermissions` int(11) NULL,
  `NetworkJoin` int(11) NULL,
  `NetworkJoinOptions` int(11) NULL,
  `ContactPermissions` int(11) NULL,
  `ContactJoin` int(11) NULL,
  `ContactJoinOptions` int(11) NULL,
  PRIMARY KEY (`GroupID`)
);

DROP TABLE IF EXISTS `groupagents`;
CREATE TABLE `groupagents` (
  `AgentID` int(11) NOT NULL AUTO_INCREMENT,
  `GroupID` int(11) NOT NULL DEFAULT 0,
  `SearchID` int(11) NOT NULL DEFAULT 0,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `CheckAction` int(11) NOT NULL DEFAULT 0,
  `AlertAction` int(11) NOT NULL DEFAULT 0,
  `AlertMessage` text NULL,
  `ContactID` int(11) NOT NULL DEFAULT 0,
  `Interval` int(11) NOT NULL DEFAULT 0,
  `Where` varchar(255) NOT NULL DEFAULT '',
  `What` text NULL,
  `DataOut` text NULL,
  `Comparor` int(11) NOT NULL DEFAULT 0,
  `DataIn` text NULL,
  `IDField` varchar(255) NOT NULL DEFAULT '',
  `AlertStyle` int(11) NOT NULL DEFAULT 0,
  `ScriptID` int(11) NOT NULL DEFAULT 0,
  `DataCollector` text NULL,
  `Category` int(11) NOT NULL DEFAULT 0,
  `TicketCategory` int(11) NOT NULL DEFAULT 0,
  `ScriptTarget` int(11) NULL,
  `GUID` varchar(50) NULL,
  PRIMARY KEY (`AgentID`)
);

DROP TABLE IF EXISTS `searchfolders`;
CREATE TABLE `searchfolders` (
  `FolderID` int(11) NOT NULL AUTO_INCREMENT,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `GUID` varchar(50) NULL,
  PRIMARY KEY (`FolderID`)
);

DROP TABLE IF EXISTS `sensorchecks`;
CREATE TABLE `sensorchecks` (
  `SensID` int(11) NOT NULL AUTO_INCREMENT,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `SQL` text NULL,
  `QueryType` int(11) NOT NULL DEFAULT 0,
  `ListDATA` text NULL,
  `FolderID` int(11) NOT NULL DEFAULT 0,
  `GUID` varchar(50) NULL,
  PRIMARY KEY (`SensID`)
);

-- Scripts and their queue.
DROP TABLE IF EXISTS `scriptfolders`;
CREATE TABLE `scriptfolders` (
  `FolderID` int(11) NOT NULL AUTO_INCREMENT,
  `ParentID` int(11) NOT NULL DEFAULT 0,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `GUID` varchar(50) NULL,
  PRIMARY KEY (`FolderID`)
);

DROP TABLE IF EXISTS `lt_scripts`;
CREATE TABLE `lt_scripts` (
  `ScriptId` int(11) NOT NULL AUTO_INCREMENT,
  `FolderId` int(11) NULL,
  `ScriptName` varchar(255) NOT NULL DEFAULT '',
  `ScriptNotes` text NULL,
  `Permission` varchar(255) NOT NULL DEFAULT '',
  `EditPermission` varchar(255) NOT NULL DEFAULT '',
  `ComputerScript` tinyint(4) NOT NULL DEFAULT 0,
  `LocationScript` tinyint(4) NOT NULL DEFAULT 0,
  `MaintenanceScript` tinyint(4) NOT NULL DEFAULT 0,
  `FunctionScript` tinyint(4) NOT NULL DEFAULT 0,
  `LicenseData` text NULL,
  `ScriptData` mediumtext NULL,
  `ScriptVersion` int(11) NOT NULL DEFAULT 0,
  `ScriptGuid` varchar(50) NULL,
  `ScriptFlags` int(11) NOT NULL DEFAULT 0,
  `Parameters` text NULL,
  `Last_User` varchar(255) NOT NULL DEFAULT '',
  `Last_Date` datetime NULL,
  PRIMARY KEY (`ScriptId`)
);

DROP TABLE IF EXISTS `pendingscripts`;
CREATE TABLE `pendingscripts` (
  `ScheduledID` int(11) NOT NULL DEFAULT 0,
  `ScriptID` int(11) NULL,
  `ComputerID` int(11) NOT NULL DEFAULT 0,
  `TargetComputerID` int(11) NOT NULL DEFAULT 0,
  `ClientID` int(11) NOT NULL DEFAULT 0,
  `NextRun` datetime NULL,
  `Priority` int(11) NOT NULL DEFAULT 0,
  `Parameters` text NULL,
  `RepeatCount` int(11) NOT NULL DEFAULT 0,
  `Offset` int(11) NOT NULL DEFAULT 0
);

-- Commands the server can send to an agent (Sync2.CreateRemoteCommandName writes by ID).
DROP TABLE IF EXISTS `remotecommands`;
CREATE TABLE `remotecommands` (
  `ID` int(11) NOT NULL,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `Description` text NULL,
  `Level` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`)
);

DROP TABLE IF EXISTS `properties`;
CREATE TABLE `properties` (
  `Name` varchar(255) NOT NULL,
  `Value` text NULL,
  PRIMARY KEY (`Name`)
);

DROP TABLE IF EXISTS `plugins`;
CREATE TABLE `plugins` (
  `GUID` varchar(50) NOT NULL,
  `Enable` tinyint(4) NOT NULL DEFAULT 0,
  `RemoteAgent` tinyint(4) NOT NULL DEFAULT 0,
  PRIMARY KEY (`GUID`)
);

-- Users' rights and audit trail.
DROP TABLE IF EXISTS `usersec`;
CREATE TABLE `usersec` (
  `UserID` int(11) NOT NULL,
  `ClientID` int(11) NOT NULL DEFAULT 0,
  `ComputerID` int(11) NOT NULL DEFAULT 0,
  KEY (`UserID`)
);

DROP TABLE IF EXISTS `auditactions`;
CREATE TABLE `auditactions` (
  `ActionID` int(11) NOT NULL AUTO_INCREMENT,
  `Name` varchar(255) NOT NULL DEFAULT '',
  `Level` int(11) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ActionID`)
);

DROP TABLE IF EXISTS `h_users`;
CREATE TABLE `h_users` (
  `HisID` int(11) NOT NULL AUTO_INCREMENT,
  `UserID` int(11) NOT NULL DEFAULT 0,
  `Message` text NULL,
  `ID` int(11) NOT NULL DEFAULT 0,
  `AuditAction` int(11) NOT NULL DEFAULT 0,
  `Undo` text NULL,
  PRIMARY KEY (`HisID`)
);

-- The host's own rows that the plug-in expects to find.
INSERT INTO `alerttemplate` (`Name`, `Comment`, `Last_User`, `Last_Date`, `GUID`) VALUES
  ('Default - Create Automate Ticket', 'Creates a ticket.', 'Admin', '2013-01-01 00:00:00', 'f5a4c1e2-0b1d-4c54-9a0e-6f1d2b3c4d01'),
  ('~Autofix Action Restart Service', 'Restarts the service.', 'Admin', '2013-01-01 00:00:00', 'f5a4c1e2-0b1d-4c54-9a0e-6f1d2b3c4d02');

INSERT INTO `plugins` (`GUID`, `Enable`, `RemoteAgent`) VALUES
  ('ab69799d-65d4-4c20-8c42-a1cc8426ae0f', 1, 1);
