-- Oracle stand-in's database on MariaDB: what Oracle has built in and the library's SQL uses, the
-- objects the library expects of the application's schema, and the tables the tests use.
CREATE DATABASE IF NOT EXISTS DBMS_APPLICATION_INFO;
CREATE DATABASE IF NOT EXISTS dblib;
CREATE USER IF NOT EXISTS 'dblib'@'%' IDENTIFIED BY 'dblib';
GRANT ALL ON dblib.* TO 'dblib'@'%';
GRANT EXECUTE ON DBMS_APPLICATION_INFO.* TO 'dblib'@'%';

DELIMITER //
CREATE OR REPLACE PROCEDURE DBMS_APPLICATION_INFO.SET_CLIENT_INFO(client_info VARCHAR(64))
BEGIN
  SET @client_info = client_info;
END//
CREATE OR REPLACE PROCEDURE DBMS_APPLICATION_INFO.SET_MODULE(module_name VARCHAR(64), action_name VARCHAR(64))
BEGIN
  SET @module_name = module_name;
  SET @action_name = action_name;
END//
DELIMITER ;

USE dblib;
CREATE TABLE IF NOT EXISTS id_counter (entity VARCHAR(100) PRIMARY KEY, last_id BIGINT NOT NULL);
-- Ids that the tests give item by hand stay below the ones id_gen gives.
INSERT INTO id_counter (entity, last_id) VALUES ('item', 1000) ON DUPLICATE KEY UPDATE last_id = GREATEST(last_id, 1000);
CREATE OR REPLACE SEQUENCE global_seq;
CREATE OR REPLACE SEQUENCE other_seq START WITH 1000;
CREATE TABLE IF NOT EXISTS trace (created DATETIME(6), name VARCHAR(100), message TEXT, hash BIGINT, ticks BIGINT,
  operation VARCHAR(200), iduser BIGINT, time DECIMAL(24,10), `sql` TEXT, pc TEXT, exception TEXT);
CREATE TABLE IF NOT EXISTS person (id BIGINT PRIMARY KEY, name VARCHAR(100));
CREATE TABLE IF NOT EXISTS item (id BIGINT PRIMARY KEY, parent_id BIGINT, name VARCHAR(100), norm_name VARCHAR(100),
  amount DECIMAL(12,2), score DOUBLE, qty INT, created DATETIME, data BLOB);

DELIMITER //
CREATE OR REPLACE FUNCTION id_gen(aEntity VARCHAR(100), aObject VARCHAR(100)) RETURNS BIGINT MODIFIES SQL DATA
BEGIN
  INSERT INTO id_counter (entity, last_id) VALUES (aEntity, 1) ON DUPLICATE KEY UPDATE last_id = last_id + 1;
  RETURN (SELECT last_id FROM id_counter WHERE entity = aEntity);
END//
-- Oracle's to_date for the format masks the library writes (dd, mm, yyyy, hh24, mi, ss).
CREATE OR REPLACE FUNCTION to_date(val VARCHAR(64), fmt VARCHAR(64)) RETURNS DATETIME DETERMINISTIC
BEGIN
  RETURN STR_TO_DATE(val, REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(LOWER(fmt),
    'hh24', '%H'), 'mi', '%i'), 'ss', '%s'), 'yyyy', '%Y'), 'mm', '%m'), 'dd', '%d'));
END//
DELIMITER ;
