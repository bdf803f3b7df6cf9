-- The objects of sql/ in the PostgreSQL form that the SQL Server stand-in (tds_server.py) calls:
-- a SQL Server procedure with output parameters and a result set is a procedure with INOUT
-- parameters and a refcursor; one that only returns rows or nothing is a function.
CREATE SCHEMA IF NOT EXISTS secman;

CREATE TABLE IF NOT EXISTS secman.domain (
    name          varchar(100) NOT NULL PRIMARY KEY,
    path          varchar(400) NOT NULL,
    adminuser     varchar(400),
    adminpassword varchar(400)
);

CREATE OR REPLACE PROCEDURE secman.sps_domain(INOUT numberofrecords integer, INOUT domains refcursor)
LANGUAGE plpgsql AS $$
BEGIN
    SELECT count(*) INTO numberofrecords FROM secman.domain;
    OPEN domains FOR SELECT name, path, adminuser, adminpassword FROM secman.domain ORDER BY name;
END $$;

CREATE TABLE IF NOT EXISTS public.concurrency (
    tablename       varchar(128) NOT NULL,
    primarykeyname  varchar(128) NOT NULL,
    primarykeyvalue integer      NOT NULL,
    processdatetime timestamp    NOT NULL,
    PRIMARY KEY (tablename, primarykeyname, primarykeyvalue)
);

CREATE OR REPLACE FUNCTION public.sps_checkconcurrency(tablename varchar, primarykeyname varchar, primarykeyvalue integer)
RETURNS timestamp LANGUAGE sql AS $$
    SELECT coalesce(
        (SELECT c.processdatetime FROM public.concurrency c
         WHERE c.tablename = $1 AND c.primarykeyname = $2 AND c.primarykeyvalue = $3),
        timestamp '1753-01-01')
$$;

CREATE OR REPLACE FUNCTION public.spu_setconcurrency(tablename varchar, primarykeyname varchar, primarykeyvalue integer, processdatetime timestamp)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO public.concurrency (tablename, primarykeyname, primarykeyvalue, processdatetime)
    VALUES ($1, $2, $3, $4)
    ON CONFLICT (tablename, primarykeyname, primarykeyvalue) DO UPDATE SET processdatetime = excluded.processdatetime
$$;
