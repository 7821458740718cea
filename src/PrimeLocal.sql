-- The local database's fourteen tables, with the columns that Program.cs reads.
-- Dates are held in the form the program writes in its filters: 'yyyyMMdd HH:mm:ss'.
CREATE TABLE COMPANY (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CODE varchar(20), CLIENTCODE varchar(20), AGENT_CODE varchar(20), ASC_CLASS varchar(20), ASC_CO_TYP varchar(20));
CREATE TABLE CLIENTS (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CODE varchar(20));
CREATE TABLE PERSONS (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CODE varchar(20), GROUP_COD1 varchar(20), GROUP_COD2 varchar(20), GROUP_COD3 varchar(20));
CREATE TABLE OFFICERS (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CODE varchar(20), CO_CODE varchar(20));
CREATE TABLE SHARECAP (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CO_CODE varchar(20));
CREATE TABLE SHAREHOLDERS (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CODE varchar(20), CO_CODE varchar(20));
CREATE TABLE GRPCODE (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, GROUPCODE varchar(20));
CREATE TABLE GRPCODE_DETAILS (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, GROUPCODE varchar(20));
CREATE TABLE SEALS (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CO_CODE varchar(20));
CREATE TABLE DOCUMENT (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CO_CODE varchar(20));
CREATE TABLE ASC_CLASS (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CLASS_CODE varchar(20));
CREATE TABLE ASC_CO_TYPE (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CLASS_CODE varchar(20));
CREATE TABLE UNITS (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CO_CODE varchar(20));
CREATE TABLE UNITS_REGISTER (RN int NOT NULL PRIMARY KEY, CREATED_ON datetime, UPDATED_ON datetime, CO_CODE varchar(20));
