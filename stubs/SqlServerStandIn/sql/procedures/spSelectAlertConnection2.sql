-- @sOrgDB NVARCHAR
-- @sUserID NVARCHAR
SELECT sConnectionID FROM AlertConnections WHERE sOrgDB = @sOrgDB AND sUserID = @sUserID ORDER BY sConnectionID;
