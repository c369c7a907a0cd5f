-- Database of the SQL Server stand-in (PostgreSQL), loaded afresh at each start as the postgres user:
-- LOGIN.ConnectMap and its procedure, one role and schema of the same name for each customer's
-- database user (so that "$user" in the search_path finds its tables), and PELMETRA_SHR.
SET client_min_messages = warning;
DROP DATABASE IF EXISTS pqi WITH (FORCE);
DROP ROLE IF EXISTS pqi, pqi_user1, pqi_user2;
CREATE ROLE pqi LOGIN SUPERUSER PASSWORD 'pqi';
CREATE ROLE pqi_user1;
CREATE ROLE pqi_user2;
CREATE DATABASE pqi OWNER pqi;
\connect pqi

CREATE SCHEMA login;
CREATE TABLE login.ConnectMap (Customer int PRIMARY KEY, UserName varchar(128) NOT NULL);
CREATE FUNCTION login.pqi_GetConnectMapByCustomer_ReadOnly(int) RETURNS varchar
	LANGUAGE sql AS 'SELECT UserName FROM login.ConnectMap WHERE Customer = $1';
INSERT INTO login.ConnectMap VALUES (1, 'pqi_user1'), (2, 'pqi_user2');

CREATE SCHEMA pqi_user1 AUTHORIZATION pqi_user1;
CREATE SCHEMA pqi_user2 AUTHORIZATION pqi_user2;
CREATE SCHEMA pelmetra_shr;
SET search_path = pqi_user1;
CREATE TABLE Company (ID int PRIMARY KEY, Name varchar(100), Industry varchar(100));
CREATE TABLE Address (ID int PRIMARY KEY, CompanyID int, AddressLine1 varchar(100), AddressLine2 varchar(100),
	City varchar(100), StateOrProvince varchar(100), PostalCode varchar(20), Country varchar(100));
CREATE TABLE Facility (ID int PRIMARY KEY, AddressID int, Name varchar(100), Voltage varchar(20), UtilitySupplyVoltage varchar(20));
CREATE TABLE FacilityAudit (ID int PRIMARY KEY, FacilityID int, AuditName varchar(100), StartDate date, EndDate date, Notes varchar(1000));
CREATE TABLE Area (ID int PRIMARY KEY, FacilityAuditID int, Name varchar(100));
CREATE TABLE Equipment (ID int PRIMARY KEY, FacilityAuditID int, Title varchar(100), Rank int, Content varchar(1000));
CREATE TABLE AreaEquipment (AreaID int, EquipmentID int);
CREATE TABLE AuditCurve (ID int PRIMARY KEY, EquipmentID int, TestCurveDB varchar(10), TestCurveID int);
CREATE TABLE Manufacturer (ID int PRIMARY KEY, Name varchar(100), URL varchar(200));
CREATE TABLE Series (ID int PRIMARY KEY, ManufacturerID int, Name varchar(100), Description varchar(1000), URL varchar(200));
CREATE TABLE Component (ID int PRIMARY KEY, SeriesID int, Model varchar(100), ComponentType varchar(100));
CREATE TABLE TestCurve (ID int PRIMARY KEY, ComponentID int, Name varchar(100));
CREATE TABLE TestCurvePoint (ID int PRIMARY KEY, TestCurveID int, Magnitude float, Duration float);
DO $$
DECLARE t text;
BEGIN
	FOR t IN SELECT tablename FROM pg_tables WHERE schemaname = 'pqi_user1' LOOP
		EXECUTE format('CREATE TABLE pqi_user2.%I (LIKE pqi_user1.%I INCLUDING ALL)', t, t);
		IF t IN ('manufacturer', 'series', 'component', 'testcurve', 'testcurvepoint') THEN
			EXECUTE format('CREATE TABLE pelmetra_shr.%I (LIKE pqi_user1.%I INCLUDING ALL)', t, t);
		END IF;
	END LOOP;
END $$;
GRANT SELECT ON ALL TABLES IN SCHEMA pqi_user1 TO pqi_user1;
GRANT SELECT ON ALL TABLES IN SCHEMA pqi_user2 TO pqi_user2;
GRANT USAGE ON SCHEMA pelmetra_shr TO PUBLIC;
GRANT SELECT ON ALL TABLES IN SCHEMA pelmetra_shr TO PUBLIC;

-- Customer 1: a bakery whose mixer drive rides on its own (USER) curve and whose oven contactor
-- on PELMETRA's, and a warehouse; customer 2: one mill; customer 3: not mapped.
INSERT INTO Company VALUES (1, 'Acme Foods', 'Food processing');
INSERT INTO Address VALUES (1, 1, '100 Mill Road', NULL, 'Sherbrooke', 'QC', 'J1H 1A1', 'Canada'),
	(2, 1, '5 Dock Street', 'Unit 2', 'Montreal', 'QC', 'H3C 2B2', 'Canada');
INSERT INTO Facility VALUES (1, 1, 'Acme Bakery', '600 V', '25 kV'), (2, 2, 'Acme Warehouse', '347/600 V', '12 kV');
INSERT INTO FacilityAudit VALUES (1, 1, 'Bakery audit', '2026-03-02', '2026-03-06', 'Sags from the utility feeder'),
	(2, 2, 'Warehouse audit', '2026-04-01', '2026-04-02', NULL);
INSERT INTO Area VALUES (1, 1, 'Mixing room'), (2, 1, 'Oven line');
INSERT INTO Equipment VALUES (1, 1, 'Mixer drive', 1, 'Drive of the dough mixer'), (2, 1, 'Oven controls', 2, 'Contactor of the tunnel oven'),
	(3, 2, 'Conveyor', 1, 'Motor starter');
INSERT INTO AreaEquipment VALUES (1, 1), (2, 2);
INSERT INTO AuditCurve VALUES (1, 1, 'USER', 1), (2, 2, 'PELMETRA', 1);
INSERT INTO Manufacturer VALUES (1, 'Acme Controls', 'http://controls.example');
INSERT INTO Series VALUES (1, 1, 'AC-100', 'In-house drives', NULL);
INSERT INTO Component VALUES (1, 1, 'AC-110', 'Drive');
INSERT INTO TestCurve VALUES (1, 1, 'AC-110 ride-through');
INSERT INTO TestCurvePoint VALUES (1, 1, 0.7, 0.05), (2, 1, 0.5, 0.5);
INSERT INTO pelmetra_shr.Manufacturer VALUES (1, 'Contactor Works', 'http://contactors.example'), (2, 'Relay House', NULL);
INSERT INTO pelmetra_shr.Series VALUES (1, 1, 'CW-9', 'AC contactors', NULL), (2, 2, 'RH-2', 'Control relays', NULL);
INSERT INTO pelmetra_shr.Component VALUES (1, 1, 'CW-9-32', 'Contactor');
INSERT INTO pelmetra_shr.TestCurve VALUES (1, 1, 'CW-9-32 dropout');
INSERT INTO pelmetra_shr.TestCurvePoint VALUES (1, 1, 0.5, 0.1);
INSERT INTO pqi_user2.Company VALUES (1, 'Globex', 'Mining');
INSERT INTO pqi_user2.Address VALUES (1, 1, '1 Pit Road', NULL, 'Val-d''Or', 'QC', 'J9P 1A1', 'Canada');
INSERT INTO pqi_user2.Facility VALUES (1, 1, 'Globex Mill', '4160 V', '69 kV');
