-- Sample rows for the stand-in host database (load after labtech.sql, before or after the plug-in's
-- start-up). Clients, locations and computers match the Belnetia API stand-in's seed
-- (stubs/BelnetiaApi/seed.json): computer names are the endpoints' host names.
-- Services carry WRSVC for computers with the agent installed (Running, or Stopped on computer 3).
-- Computer 10 has no WRSVC service, so once plugin rows are loaded it reads as uninstalled.

INSERT INTO `clients` (`ClientID`, `Name`) VALUES
  (1, 'Contoso'),
  (2, 'Fabrikam'),
  (3, 'Northwind'),
  (4, 'Litware');

INSERT INTO `locations` (`LocationID`, `ClientID`, `Name`) VALUES
  (1, 1, 'Contoso Main'),
  (2, 2, 'Fabrikam Branch'),
  (3, 3, 'Northwind Remote'),
  (4, 4, 'Litware Office');

INSERT INTO `computers` (`ComputerID`, `ClientID`, `LocationID`, `Name`, `Domain`, `UserName`, `OS`) VALUES
  (1, 1, 1, 'WS-CONTOSO-01', 'CONTOSO', 'alice', 'Microsoft Windows 10 Pro x64'),
  (2, 1, 1, 'SRV-CONTOSO-01', 'CONTOSO', 'administrator', 'Microsoft Windows Server 2019 Standard x64'),
  (3, 1, 1, 'WS-CONTOSO-02', 'CONTOSO', 'bob', 'Microsoft Windows 10 Pro x64'),
  (4, 2, 2, 'WS-FABRIKAM-01', 'FABRIKAM', 'carol', 'Microsoft Windows 11 Pro x64'),
  (5, 2, 2, 'WS-FABRIKAM-02', 'FABRIKAM', 'dave', 'Microsoft Windows 10 Pro'),
  (6, 3, 3, 'WS-NORTHWIND-01', 'NORTHWIND', 'erin', 'Microsoft Windows 10 Pro x64'),
  (7, 1, 1, 'WS-CONTOSO-03', 'CONTOSO', 'frank', 'Microsoft Windows 10 Pro x64'),
  (8, 2, 2, 'MAC-FABRIKAM-01', 'FABRIKAM', 'grace', 'Mac OS X 13.4'),
  (9, 4, 4, 'WS-LITWARE-01', 'LITWARE', 'heidi', 'Microsoft Windows 10 Pro x64'),
  (10, 2, 2, 'WS-FABRIKAM-03', 'FABRIKAM', 'ivan', 'Microsoft Windows 10 Pro x64');

INSERT INTO `services` (`ComputerID`, `Name`, `State`) VALUES
  (1, 'WRSVC', 'Running'),
  (2, 'WRSVC', 'Running'),
  (3, 'WRSVC', 'Stopped'),
  (4, 'WRSVC', 'Running'),
  (5, 'WRSVC', 'Running'),
  (6, 'WRSVC', 'Running'),
  (7, 'Spooler', 'Running'),
  (10, 'Spooler', 'Running');

INSERT INTO `software` (`ComputerID`, `Name`) VALUES
  (1, 'Belnetia SecureAnywhere'),
  (2, 'Belnetia SecureAnywhere'),
  (3, 'Belnetia SecureAnywhere'),
  (4, 'Belnetia SecureAnywhere'),
  (5, 'Belnetia SecureAnywhere'),
  (6, 'Belnetia SecureAnywhere');

INSERT INTO `processes` (`ComputerID`, `Name`) VALUES
  (1, 'WRSA.exe'),
  (2, 'WRSA.exe'),
  (4, 'WRSA.exe'),
  (5, 'WRSA.exe'),
  (6, 'WRSA.exe');

-- User 1 may see clients 1 to 3 and their computers.
INSERT INTO `usersec` (`UserID`, `ClientID`, `ComputerID`) VALUES
  (1, 1, 0), (1, 2, 0), (1, 3, 0),
  (1, 0, 1), (1, 0, 2), (1, 0, 3), (1, 0, 4), (1, 0, 5), (1, 0, 6);
