-- The security domains that the directory helpers read: one row a domain, with its LDAP path and
-- administrator, each encrypted by CryptographyHelper.
CREATE SCHEMA SecMan
GO

CREATE TABLE SecMan.Domain (
    Name          varchar(100) NOT NULL PRIMARY KEY,
    Path          varchar(400) NOT NULL,
    AdminUser     varchar(400) NULL,
    AdminPassword varchar(400) NULL
)
GO

CREATE PROCEDURE SecMan.sps_Domain
    @NumberOfRecords int OUTPUT
AS
    SELECT @NumberOfRecords = COUNT(*) FROM SecMan.Domain

    SELECT Name, Path, AdminUser, AdminPassword FROM SecMan.Domain ORDER BY Name
GO
