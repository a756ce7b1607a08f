-- Lordalia cloud directory database (SQL Server): the companies (venues) hosted in the cloud and the API
-- addresses/keys of each, read by 016/017 through IDataFactory (DatabaseConfigDao, CompanyDao).
SET ANSI_NULLS ON
GO
SET QUOTED_IDENTIFIER ON
GO

/* ===================== TABLES ===================== */

-- One row a company (venue); cmpCode is the VenueID.
CREATE TABLE [dbo].[authCompanies] (
    [cmpCode] int NOT NULL,
    [cmpName] nvarchar(255) NULL,
    [cmpActive] int NOT NULL DEFAULT 1,
    [cmpHosted] int NOT NULL DEFAULT 1,
    [cmpCreated] datetime NULL DEFAULT GETDATE(),
    CONSTRAINT [PK_authCompanies] PRIMARY KEY ([cmpCode])
);
GO

-- The API endpoints of a company: apiName = user/name, apiValue = URL (path), keyValue = key/password;
-- SigningKey = the key the self-hosted server signs its tokens with.
CREATE TABLE [dbo].[authAPIs] (
    [apiCode] int IDENTITY(1,1) NOT NULL,
    [cmpCode] int NOT NULL,
    [apiName] nvarchar(255) NULL,
    [apiValue] nvarchar(1000) NULL,
    [keyValue] nvarchar(1000) NULL,
    [SigningKey] nvarchar(1000) NULL,
    [apiActive] int NOT NULL DEFAULT 1,
    CONSTRAINT [PK_authAPIs] PRIMARY KEY ([apiCode])
);
GO

/* ===================== PROCEDURES ===================== */

-- API configuration of a company (DatabaseConfigDao.Get): apiCode, apiName, apiValue, keyValue, cmpCode, SigningKey.
CREATE PROCEDURE [dbo].[authAPISel]
    @cmpCode int
AS
BEGIN
    SET NOCOUNT ON;
    SELECT A.apiCode, A.apiName, A.apiValue, A.keyValue, A.cmpCode, A.SigningKey
    FROM authAPIs A
    INNER JOIN authCompanies C ON C.cmpCode = A.cmpCode
    WHERE A.cmpCode = @cmpCode AND A.apiActive = 1 AND C.cmpActive = 1
    ORDER BY A.apiCode;
END
GO

-- Companies (CompanyDao.Get): one company, or all when @cmpCode is -1 (or below 1).
CREATE PROCEDURE [dbo].[authCMPSel]
    @cmpCode int = -1
AS
BEGIN
    SET NOCOUNT ON;
    SELECT cmpCode, cmpName, cmpActive
    FROM authCompanies
    WHERE @cmpCode IS NULL OR @cmpCode < 1 OR cmpCode = @cmpCode
    ORDER BY cmpCode;
END
GO

-- Adds a company with its API URL, or updates name and URL when it exists (CompanyDao.Insert).
-- Returns one row, column [output]: 1 = saved, -1 = bad arguments.
CREATE PROCEDURE [dbo].[authCMPInsert]
    @cmpCode int,
    @VenueName nvarchar(255),
    @Url nvarchar(1000)
AS
BEGIN
    SET NOCOUNT ON;
    IF @cmpCode IS NULL OR @cmpCode < 1 OR @VenueName IS NULL
    BEGIN
        SELECT -1 AS [output];
        RETURN;
    END
    IF EXISTS (SELECT 1 FROM authCompanies WHERE cmpCode = @cmpCode)
        UPDATE authCompanies SET cmpName = @VenueName, cmpActive = 1 WHERE cmpCode = @cmpCode;
    ELSE
        INSERT INTO authCompanies (cmpCode, cmpName, cmpActive, cmpHosted, cmpCreated) VALUES (@cmpCode, @VenueName, 1, 1, GETDATE());
    IF EXISTS (SELECT 1 FROM authAPIs WHERE cmpCode = @cmpCode)
        UPDATE authAPIs SET apiValue = @Url, apiActive = 1 WHERE cmpCode = @cmpCode;
    ELSE
        INSERT INTO authAPIs (cmpCode, apiName, apiValue, keyValue, apiActive) VALUES (@cmpCode, @VenueName, @Url, '', 1);
    SELECT 1 AS [output];
END
GO

-- Removes a company and its API rows (CompanyDao.Delete). Returns [output]: 1 = deleted, 0 = not found.
CREATE PROCEDURE [dbo].[authCMPDelete]
    @cmpCode int
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM authCompanies WHERE cmpCode = @cmpCode)
    BEGIN
        SELECT 0 AS [output];
        RETURN;
    END
    DELETE FROM authAPIs WHERE cmpCode = @cmpCode;
    DELETE FROM authCompanies WHERE cmpCode = @cmpCode;
    SELECT 1 AS [output];
END
GO

-- Codes of the active companies hosted in the cloud (DatabaseConfigDao.GetHostedIDs reads cmpCode).
CREATE PROCEDURE [dbo].[HostedIDs]
AS
BEGIN
    SET NOCOUNT ON;
    SELECT cmpCode FROM authCompanies WHERE cmpActive = 1 AND cmpHosted = 1 ORDER BY cmpCode;
END
GO

-- Adds an API row to a company (ApiUrlDao.Insert). Returns one row, column [output]:
-- 1 = saved, 0 = the company has a row of that name already, -1 = bad arguments or no such company.
CREATE PROCEDURE [dbo].[authAPIInsert]
    @cmpCode int,
    @apiName nvarchar(255),
    @apiValue nvarchar(1000)
AS
BEGIN
    SET NOCOUNT ON;
    IF @cmpCode IS NULL OR @cmpCode < 1 OR @apiName IS NULL OR @apiName = ''
        OR NOT EXISTS (SELECT 1 FROM authCompanies WHERE cmpCode = @cmpCode)
    BEGIN
        SELECT -1 AS [output];
        RETURN;
    END
    IF EXISTS (SELECT 1 FROM authAPIs WHERE cmpCode = @cmpCode AND apiName = @apiName AND apiActive = 1)
    BEGIN
        SELECT 0 AS [output];
        RETURN;
    END
    INSERT INTO authAPIs (cmpCode, apiName, apiValue, keyValue, SigningKey, apiActive)
    VALUES (@cmpCode, @apiName, @apiValue, '',
            (SELECT MAX(SigningKey) FROM authAPIs WHERE cmpCode = @cmpCode AND apiActive = 1), 1);
    SELECT 1 AS [output];
END
GO

-- Changes the address of a company's API row (ApiUrlDao.Update). Returns [output]: 1 = saved, 0 = not found.
CREATE PROCEDURE [dbo].[authAPIUpdate]
    @cmpCode int,
    @apiName nvarchar(255),
    @apiValue nvarchar(1000)
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM authAPIs WHERE cmpCode = @cmpCode AND apiName = @apiName AND apiActive = 1)
    BEGIN
        SELECT 0 AS [output];
        RETURN;
    END
    UPDATE authAPIs SET apiValue = @apiValue WHERE cmpCode = @cmpCode AND apiName = @apiName AND apiActive = 1;
    SELECT 1 AS [output];
END
GO

-- Removes a company's API row (ApiUrlDao.Delete). Returns [output]: 1 = deleted, 0 = not found.
CREATE PROCEDURE [dbo].[authAPIDelete]
    @cmpCode int,
    @apiName nvarchar(255)
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM authAPIs WHERE cmpCode = @cmpCode AND apiName = @apiName)
    BEGIN
        SELECT 0 AS [output];
        RETURN;
    END
    DELETE FROM authAPIs WHERE cmpCode = @cmpCode AND apiName = @apiName;
    SELECT 1 AS [output];
END
GO

-- Stores the signing key of a company on its API rows (ApiUrlDao.UpdateSigningKey; authAPISel hands it out).
-- A key already there is only replaced when @Overwrite is 1. Returns [output]: 1 = saved (or the same key is
-- there already), 0 = another key exists and was kept, -1 = bad arguments or the company has no API row.
CREATE PROCEDURE [dbo].[authAPISigningKeyUpdate]
    @cmpCode int,
    @SigningKey nvarchar(1000),
    @Overwrite int = 0
AS
BEGIN
    SET NOCOUNT ON;
    IF @cmpCode IS NULL OR @cmpCode < 1 OR @SigningKey IS NULL OR @SigningKey = ''
        OR NOT EXISTS (SELECT 1 FROM authAPIs WHERE cmpCode = @cmpCode AND apiActive = 1)
    BEGIN
        SELECT -1 AS [output];
        RETURN;
    END
    IF ISNULL(@Overwrite, 0) = 0
        AND EXISTS (SELECT 1 FROM authAPIs WHERE cmpCode = @cmpCode AND apiActive = 1
                    AND ISNULL(SigningKey, '') <> '' AND SigningKey <> @SigningKey)
    BEGIN
        SELECT 0 AS [output];
        RETURN;
    END
    UPDATE authAPIs SET SigningKey = @SigningKey WHERE cmpCode = @cmpCode AND apiActive = 1;
    SELECT 1 AS [output];
END
GO
