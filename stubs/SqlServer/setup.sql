-- SQL Server stand-in's database on PostgreSQL, run by the postgres superuser: what SQL Server has
-- built in and the library's SQL uses (getdate, isnull, + between texts), the objects the library
-- expects of the application's schema, and the tables the tests use.
SELECT 'CREATE ROLE dblib LOGIN PASSWORD ''dblib''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'dblib')\gexec
SELECT 'CREATE DATABASE dblib OWNER dblib' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'dblib')\gexec
\connect dblib
SET ROLE dblib;
SET client_min_messages = warning;
CREATE OR REPLACE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT clock_timestamp()::timestamp';
CREATE OR REPLACE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql AS 'SELECT coalesce($1, $2)';
DO $$ BEGIN
  CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
EXCEPTION WHEN duplicate_function THEN NULL;
END $$;

CREATE TABLE IF NOT EXISTS id_counter (entity text PRIMARY KEY, last_id bigint NOT NULL);
CREATE OR REPLACE FUNCTION id_gen(aentity text, aobject text) RETURNS bigint LANGUAGE sql AS $$
  INSERT INTO id_counter (entity, last_id) VALUES (aentity, 1)
  ON CONFLICT (entity) DO UPDATE SET last_id = id_counter.last_id + 1 RETURNING last_id
$$;
CREATE SEQUENCE IF NOT EXISTS global_seq;
CREATE TABLE IF NOT EXISTS trace (created timestamp, name varchar(100), message text, hash bigint, ticks bigint,
  operation varchar(200), iduser bigint, time numeric(24,10), sql text, pc text, exception text);
CREATE TABLE IF NOT EXISTS person (id bigint PRIMARY KEY, name varchar(100));
CREATE TABLE IF NOT EXISTS item (id bigint PRIMARY KEY, parent_id bigint, name varchar(100), norm_name varchar(100),
  amount numeric(12,2), score double precision, qty int, created timestamp, data bytea);
