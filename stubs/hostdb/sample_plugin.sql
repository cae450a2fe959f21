-- Sample rows for the plug-in's own tables. These tables are created by the plug-in at start-up
-- (Sync2.Initialize, DatabaseCreator), so load this file only after start-up has run once.
-- plugin_belnetia3_clients ties host clients to the API stand-in's sites (stubs/BelnetiaApi/seed.json);
-- nothing in the code fills BelnetiaSiteId, a settings page would. Litware (client 4) has no site.
-- plugin_belnetia3_computers.MachineId is what the agent-side plug-in writes on each computer.
-- Computer 10's MachineId is unknown to the API and the computer has no WRSVC service, so
-- ReconcileUninstalled clears its row; ComputerId 999 is not in `computers`, so its row is removed.
-- Every statement is an upsert, so the file can be loaded again.

INSERT INTO `plugin_belnetia3_clients` (`ClientId`, `BelnetiaSiteKeycode`, `BelnetiaSiteId`) VALUES
  (1, 'SA10-AAAA-AAAA-0001', '11111111-1111-4111-8111-111111111111'),
  (2, 'SA10-BBBB-BBBB-0002', '22222222-2222-4222-8222-222222222222'),
  (3, 'SA10-CCCC-CCCC-0003', '33333333-3333-4333-8333-333333333333')
ON DUPLICATE KEY UPDATE `BelnetiaSiteKeycode` = VALUES(`BelnetiaSiteKeycode`), `BelnetiaSiteId` = VALUES(`BelnetiaSiteId`);

INSERT INTO `plugin_belnetia3_computers` (`ComputerId`, `MachineId`) VALUES
  (1, 'MID-A1B2C3D4-0001'),
  (2, 'MID-A1B2C3D4-0002'),
  (3, 'MID-A1B2C3D4-0003'),
  (4, 'MID-B2C3D4E5-0001'),
  (5, 'MID-B2C3D4E5-0002'),
  (6, 'MID-C3D4E5F6-0001'),
  (10, 'MID-B2C3D4E5-0099'),
  (999, 'MID-GONE-0000-0001')
ON DUPLICATE KEY UPDATE `MachineId` = VALUES(`MachineId`);
