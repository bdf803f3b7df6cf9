-- The last process time of each row that DataAccessLogicBase.CheckConcurrency guards.
CREATE TABLE dbo.Concurrency (
    TableName       varchar(128) NOT NULL,
    PrimaryKeyName  varchar(128) NOT NULL,
    PrimaryKeyValue int          NOT NULL,
    ProcessDateTime datetime     NOT NULL,
    PRIMARY KEY (TableName, PrimaryKeyName, PrimaryKeyValue)
)
GO

-- A row never set reads as the earliest datetime, before any LastUpdate.
CREATE PROCEDURE dbo.sps_CheckConcurrency
    @TableName       varchar(128),
    @PrimaryKeyName  varchar(128),
    @PrimaryKeyValue int
AS
    SELECT COALESCE(
        (SELECT ProcessDateTime FROM dbo.Concurrency
         WHERE TableName = @TableName AND PrimaryKeyName = @PrimaryKeyName AND PrimaryKeyValue = @PrimaryKeyValue),
        CONVERT(datetime, '17530101', 112))
GO

CREATE PROCEDURE dbo.spu_SetConcurrency
    @TableName       varchar(128),
    @PrimaryKeyName  varchar(128),
    @PrimaryKeyValue int,
    @ProcessDateTime datetime
AS
    UPDATE dbo.Concurrency SET ProcessDateTime = @ProcessDateTime
    WHERE TableName = @TableName AND PrimaryKeyName = @PrimaryKeyName AND PrimaryKeyValue = @PrimaryKeyValue

    IF @@ROWCOUNT = 0
        INSERT INTO dbo.Concurrency (TableName, PrimaryKeyName, PrimaryKeyValue, ProcessDateTime)
        VALUES (@TableName, @PrimaryKeyName, @PrimaryKeyValue, @ProcessDateTime)
GO
