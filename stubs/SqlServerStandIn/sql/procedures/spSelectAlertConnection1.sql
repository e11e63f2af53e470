-- @sOrgDB NVARCHAR
SELECT sConnectionID FROM AlertConnections WHERE sOrgDB = @sOrgDB ORDER BY sConnectionID;
