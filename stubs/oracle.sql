-- Stand-in for what the Oracle server itself gives Login, on MariaDB (loaded by stubs/oracle-db before
-- db/schema.sql): the schema sd_hospital, the accounts scott (Login's first account) and sd_hospital,
-- userenv('SESSIONID') and the view v$session, so that Login logs exactly its own session.
DELETE FROM mysql.global_priv WHERE User = '';
FLUSH PRIVILEGES;
CREATE DATABASE sd_hospital;
CREATE USER scott@'%' IDENTIFIED BY 'tiger';
CREATE USER sd_hospital@'%' IDENTIFIED BY 'Hosp2026pw';
GRANT SELECT, INSERT, EXECUTE ON sd_hospital.* TO scott@'%';
GRANT ALL ON sd_hospital.* TO sd_hospital@'%';
CREATE FUNCTION sd_hospital.userenv(parameter VARCHAR(30)) RETURNS BIGINT
	RETURN CASE WHEN UPPER(parameter) = 'SESSIONID' THEN CONNECTION_ID() END;
CREATE VIEW sd_hospital.`v$session` AS
	SELECT ID AS SID, ID AS AUDSID, 1 AS `serial#`, HOST AS PROGRAM FROM information_schema.PROCESSLIST;
