-- @sConnectionID NVARCHAR
-- @sOrgDB NVARCHAR
-- @sUserID NVARCHAR
INSERT OR REPLACE INTO AlertConnections (sConnectionID, sOrgDB, sUserID) VALUES (@sConnectionID, @sOrgDB, @sUserID);
