-- The Alerts server's connections (HostMode).
CREATE TABLE AlertConnections (
    sConnectionID NVARCHAR(128) NOT NULL PRIMARY KEY,
    sOrgDB NVARCHAR(128) NOT NULL,
    sUserID NVARCHAR(128) NOT NULL
);
