-- @sConnectionID NVARCHAR
-- @sOrgDB NVARCHAR
-- @sUserID NVARCHAR
DELETE FROM AlertConnections WHERE sConnectionID = @sConnectionID AND sOrgDB = @sOrgDB AND sUserID = @sUserID;
