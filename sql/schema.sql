-- Management database schema (PostgreSQL). Table and column names are the mappers' (upper case, quoted).
-- The schema name is the program's "DatabaseSchema" setting; psql variable :schema (default multitenant).
\if :{?schema}
\else
\set schema multitenant
\endif
CREATE SCHEMA IF NOT EXISTS :"schema";
SET search_path TO :"schema";

-- Maker's tables: applications and settings
CREATE TABLE "APPLICATION" (
    "APPL_ID" integer PRIMARY KEY,
    "APPL_NAME" varchar(255) NOT NULL,
    "APPL_IS_SUITE" boolean NOT NULL DEFAULT false
);

CREATE TABLE "SETTING" (
    "SETT_APPL_ID" integer NOT NULL,
    "SETT_NAME" varchar(255) NOT NULL,
    "SETT_VALUE" text,
    PRIMARY KEY ("SETT_APPL_ID", "SETT_NAME")
);

-- Servers part
CREATE TABLE "APPLICATION_WEB_SITE" (
    "WEAP_ID" serial PRIMARY KEY,
    "WEAP_NAME" varchar(32) NOT NULL,
    "WEAP_DISPLAY_NAME" varchar(250) NOT NULL,
    "WEAP_APPL_ID" integer NOT NULL REFERENCES "APPLICATION" ("APPL_ID"),
    "WEAP_ORDER" integer NOT NULL DEFAULT 0
);

CREATE TABLE "APPLICATION_WINDOWS_SERVICE" (
    "WISE_ID" serial PRIMARY KEY,
    "WISE_APPL_ID" integer NOT NULL REFERENCES "APPLICATION" ("APPL_ID"),
    "WISE_FILE_NAME" varchar(50) NOT NULL,
    "WISE_DISPLAY_NAME" varchar(50) NOT NULL,
    "WISE_NAME" varchar(50) NOT NULL,
    "WISE_PARAMETERS" varchar(50) NOT NULL
);

CREATE TABLE "SERVER" (
    "SERV_ID" serial PRIMARY KEY,
    "SERV_NAME" varchar(255) NOT NULL,
    "SERV_OS_NAME" varchar(255),
    "SERV_OS_ARCHITECTURE" varchar(255),
    "SERV_OS_PACK" varchar(255),
    "SERV_MEM_TOTAL" bigint,
    "SERV_PROC_LOGICAL" integer,
    "SERV_PROC_PHYSICAL" integer,
    "SERV_PARENT" integer,
    "SERV_URL_AGENT" varchar(500)
);

CREATE TABLE "SERVER_DETAIL_DISK" (
    "SEDD_ID" serial PRIMARY KEY,
    "SEDD_SERVER_ID" integer NOT NULL REFERENCES "SERVER" ("SERV_ID") ON DELETE CASCADE,
    "SEDD_NAME" varchar(255),
    "SEDD_TOTAL" bigint NOT NULL,
    "SEDD_FREE" bigint NOT NULL
);

CREATE TABLE "SERVER_ROLE" (
    "SERO_ID" serial PRIMARY KEY,
    "SERO_SERVER_ID" integer NOT NULL REFERENCES "SERVER" ("SERV_ID") ON DELETE CASCADE,
    "SERO_TYPE" integer NOT NULL
);

CREATE TABLE "SETUP_APPLICATION" (
    "SEAP_ID" serial PRIMARY KEY,
    "SEAP_SERO_ID" integer NOT NULL REFERENCES "SERVER_ROLE" ("SERO_ID") ON DELETE CASCADE,
    "SEAP_APPLICATION_ID" integer NOT NULL,
    "SEAP_APPLICATION_VERSION" varchar(15) NOT NULL,
    "SEAP_APPLICATION_PATH" varchar(255) NOT NULL,
    "SEAP_PRODUCT_VERSION" integer NOT NULL
);

CREATE TABLE "WEB_SITE" (
    "WSIT_ID" serial PRIMARY KEY,
    "WSIT_SERO_ID" integer NOT NULL REFERENCES "SERVER_ROLE" ("SERO_ID") ON DELETE CASCADE,
    "WSIT_NAME" varchar(255) NOT NULL,
    "WSIT_DEFAULT" boolean NOT NULL DEFAULT false,
    "WSIT_DEFAULT_POOLNAME" varchar(255)
);

CREATE TABLE "WEB_APPPOOL" (
    "WAPO_ID" serial PRIMARY KEY,
    "WAPO_SERO_ID" integer NOT NULL REFERENCES "SERVER_ROLE" ("SERO_ID") ON DELETE CASCADE,
    "WAPO_NAME" varchar(255) NOT NULL
);

-- Catalogue: applications (ids are ApplicationCode), their web sites and Windows services
INSERT INTO "APPLICATION" ("APPL_ID", "APPL_NAME", "APPL_IS_SUITE") VALUES
    (1, 'AML', true), (2, 'AFI', true), (3, 'Control', false), (4, 'Server', false), (5, 'Generic service', false);

INSERT INTO "APPLICATION_WEB_SITE" ("WEAP_NAME", "WEAP_DISPLAY_NAME", "WEAP_APPL_ID", "WEAP_ORDER") VALUES
    ('aml', 'AML web console', 1, 1), ('amlapi', 'AML web services', 1, 2), ('afi', 'AFI web console', 2, 1);

INSERT INTO "APPLICATION_WINDOWS_SERVICE" ("WISE_APPL_ID", "WISE_FILE_NAME", "WISE_DISPLAY_NAME", "WISE_NAME", "WISE_PARAMETERS") VALUES
    (1, 'Renlaza.AML.Service.exe', '{0} AML processing service', '{0}AmlService', '-tenant {0}'),
    (2, 'Renlaza.AFI.Service.exe', '{0} AFI processing service', '{0}AfiService', '-tenant {0}');

-- Tenants part
CREATE TABLE "TENANT" (
    "TENA_ID" serial PRIMARY KEY,
    "TENA_ALIAS" varchar(255) NOT NULL UNIQUE,
    "TENA_NAME" varchar(255) NOT NULL,
    "TENA_CONTACTNAME" varchar(255),
    "TENA_CONTACTPHONE" varchar(255),
    "TENA_MAIL" varchar(255),
    "TENA_DESCRIPTION" varchar(255),
    "TENA_STATUS" integer NOT NULL DEFAULT 0,
    "TENA_DB_SERVER" varchar(255),
    "TENA_SCHEMA" varchar(255),
    "TENA_USERNAME" varchar(255),
    "TENA_PASSWORD" varchar(255),
    "TENA_DB_PROVIDER" varchar(255),
    "TENA_DB_TARGET" varchar(60),
    "TENA_DB_ERROR" text,
    "TENA_DB_CONFIG" text
);

CREATE TABLE "TENANT_APPLICATION" (
    "ID" serial PRIMARY KEY,
    "TENANT_ID" integer NOT NULL REFERENCES "TENANT" ("TENA_ID") ON DELETE CASCADE,
    "SERVER_ROLE_ID" integer NOT NULL REFERENCES "SERVER_ROLE" ("SERO_ID") ON DELETE CASCADE,
    "SERVER_ROLE_URL_AGENT" varchar(500),
    "APPLICATION_ID" integer NOT NULL,
    "APPLICATION_NAME" varchar(255),
    "APPLICATION_DISPLAY_NAME" varchar(255),
    "APPLICATION_PATH" varchar(500),
    "APPLICATION_VERSION" varchar(15),
    "WEB_SITE" varchar(255),
    "WEB_APOOL" varchar(255),
    "DEPLOY_STATUS" integer NOT NULL DEFAULT 0,
    "ERROR_MESSAGE" text
);

CREATE TABLE "TENANT_WINDOWS_SERVICE" (
    "ID" serial PRIMARY KEY,
    "TENANT_ID" integer NOT NULL REFERENCES "TENANT" ("TENA_ID") ON DELETE CASCADE,
    "SERVER_ROLE_ID" integer NOT NULL REFERENCES "SERVER_ROLE" ("SERO_ID") ON DELETE CASCADE,
    "SERVER_ROLE_URL_AGENT" varchar(500),
    "WINDOWS_SERVICE_ID" integer NOT NULL,
    "APPLICATION_ID" integer NOT NULL,
    "SERVICE_NAME" varchar(255),
    "SERVICE_DISPLAY_NAME" varchar(255),
    "SERVICE_FILE_NAME" varchar(255),
    "SERVICE_PARAMETERS" varchar(255),
    "SERVICE_PATH" varchar(500),
    "SERVICE_VERSION" varchar(15),
    "DEPLOY_STATUS" integer NOT NULL DEFAULT 0,
    "ERROR_MESSAGE" text
);

CREATE TABLE "TENANT_DEPLOY" (
    "TENANT_ID" integer PRIMARY KEY REFERENCES "TENANT" ("TENA_ID") ON DELETE CASCADE,
    "CREATION_DATE" timestamp NOT NULL,
    "BEGIN_DATE" timestamp,
    "END_DATE" timestamp,
    "DEPLOY_STATUS" integer NOT NULL
);

CREATE TABLE "TENANT_DEPLOY_ACTION" (
    "ID" serial PRIMARY KEY,
    "TENANT_ID" integer NOT NULL REFERENCES "TENANT" ("TENA_ID") ON DELETE CASCADE,
    "CREATION_DATE" timestamp NOT NULL,
    "RESOURCE_ID" integer NOT NULL,
    "RESOURCE_TYPE" integer NOT NULL,
    "DEPLOY_STATUS" integer NOT NULL,
    "SERVER_ROLE_ID" integer,
    "LAST_UPDATE" timestamp,
    "ERROR_MESSAGE" text
);

CREATE TABLE "DATABASE_VERSIONS" (
    "ID" serial PRIMARY KEY,
    "DB_PROVIDER" integer NOT NULL,
    "DB_VERSION" varchar(60) NOT NULL,
    "RELEASE_DATE" timestamp NOT NULL,
    "DB_DEPENDENCY_VERSION" integer REFERENCES "DATABASE_VERSIONS" ("ID"),
    "DB_INFO" text,
    UNIQUE ("DB_PROVIDER", "DB_VERSION")
);

CREATE TABLE "DATABASE_VERSIONS_PACKAGE" (
    "VERSION_ID" integer PRIMARY KEY REFERENCES "DATABASE_VERSIONS" ("ID") ON DELETE CASCADE,
    "FILE_NAME" varchar(255),
    "FILE_HASH" varchar(64) NOT NULL,
    "FILE_SIZE" bigint NOT NULL,
    "FILE_DATA" bytea
);

-- Catalogue: the common Windows service every tenant with an application gets (application Server)
INSERT INTO "APPLICATION_WINDOWS_SERVICE" ("WISE_APPL_ID", "WISE_FILE_NAME", "WISE_DISPLAY_NAME", "WISE_NAME", "WISE_PARAMETERS") VALUES
    (4, 'Renlaza.Server.Service.exe', '{0} common services', '{0}CommonService', '-tenant {0}');

-- Identity: users, roles and their permissions, authentication providers, LDAP configurations, schedules
CREATE TABLE "AUTH_PROVIDER" (
    "AUPR_ID" serial PRIMARY KEY,
    "AUPR_NAME" varchar(255),
    "AUPR_TYPE" integer NOT NULL,
    "AUPR_SERVER" varchar(500),
    "AUPR_ENABLED" boolean NOT NULL DEFAULT true,
    "AUPR_MAX_ATTEMPTS" integer,
    "AUPR_LDAP_AUTH_TYPE" integer
);

CREATE TABLE "USER" (
    "USER_ID" serial PRIMARY KEY,
    "USER_USERNAME" varchar(255) NOT NULL UNIQUE,
    "USER_NAME" varchar(255),
    "USER_EMAIL" varchar(255),
    "USER_PHONE1" varchar(50),
    "USER_IS_ACTIVE" boolean NOT NULL DEFAULT true,
    "USER_IS_BUILTIN" boolean NOT NULL DEFAULT false,
    "USER_GUID_LDAP" varchar(255),
    "USER_AUPR_ID" integer REFERENCES "AUTH_PROVIDER" ("AUPR_ID"),
    "USER_PASSWORD" varchar(255)
);

CREATE TABLE "ROLE" (
    "ROLE_ID" serial PRIMARY KEY,
    "ROLE_NAME" varchar(255) NOT NULL,
    "ROLE_DESCRIPTION" text,
    "ROLE_IS_ACTIVE" boolean NOT NULL DEFAULT true,
    "ROLE_APPL_ID" integer NOT NULL REFERENCES "APPLICATION" ("APPL_ID")
);

CREATE TABLE "ROLE_ACCESS" (
    "ROAC_USER_ID" integer NOT NULL REFERENCES "USER" ("USER_ID") ON DELETE CASCADE,
    "ROAC_ROLE_ID" integer NOT NULL REFERENCES "ROLE" ("ROLE_ID") ON DELETE CASCADE,
    PRIMARY KEY ("ROAC_USER_ID", "ROAC_ROLE_ID")
);

CREATE TABLE "PERMISSION" (
    "PERM_ID" serial PRIMARY KEY,
    "PERM_ROLE_ID" integer NOT NULL REFERENCES "ROLE" ("ROLE_ID") ON DELETE CASCADE,
    "PERM_NAME" varchar(255) NOT NULL
);

CREATE TABLE "SCHEDULE" (
    "SCHE_ID" serial PRIMARY KEY,
    "SCHE_NAME" varchar(255),
    "SCHE_TASK_ID" integer NOT NULL,
    "SCHE_APPL_ID" integer NOT NULL DEFAULT 0,
    "SCHE_FRECUENCY" integer NOT NULL,
    "SCHE_START_DATE" timestamp NOT NULL,
    "SCHE_END_DATE" timestamp,
    "SCHE_LAST_EXECUTION" timestamp,
    "SCHE_MAX_DELAY" integer NOT NULL DEFAULT 0,
    "SCHE_RECURSE_EVERY" integer NOT NULL DEFAULT 0,
    "SCHE_DAYS_OF_WEEK" integer NOT NULL DEFAULT 0,
    "SCHE_MONTHS" integer NOT NULL DEFAULT 0,
    "SCHE_ORDINAL_DAYS" integer NOT NULL DEFAULT 0,
    "SCHE_DAYS_OF_MONTH" bigint NOT NULL DEFAULT 0
);

CREATE TABLE "LDAP_CONFIGURATION" (
    "LDCO_ID" serial PRIMARY KEY,
    "LDCO_AUPR_ID" integer NOT NULL REFERENCES "AUTH_PROVIDER" ("AUPR_ID") ON DELETE CASCADE,
    "LDCO_IS_ACTIVE" boolean NOT NULL DEFAULT true,
    "LDCO_SCHE_ID" integer REFERENCES "SCHEDULE" ("SCHE_ID"),
    "LDCO_USER" varchar(500),
    "LDCO_PASSWORD" text,
    "LDCO_FILTER_USER" text,
    "LDCO_FILTER_GROUP" text,
    "LDCO_PAGE_SIZE" integer NOT NULL DEFAULT 0,
    "LDCO_GROUP_HIERARCHY" boolean NOT NULL DEFAULT false,
    "LDCO_FIELDS" text
);

-- Catalogue: the local authentication provider, the AML roles and what each allows
INSERT INTO "AUTH_PROVIDER" ("AUPR_NAME", "AUPR_TYPE", "AUPR_ENABLED") VALUES ('Local', 0, true);

INSERT INTO "ROLE" ("ROLE_NAME", "ROLE_DESCRIPTION", "ROLE_APPL_ID") VALUES
    ('Administrator', 'Configures the platform: users, providers, servers and tenants', 1),
    ('Operator', 'Deploys and operates tenants', 1);

INSERT INTO "PERMISSION" ("PERM_ROLE_ID", "PERM_NAME") VALUES
    (1, 'configuration.read'), (1, 'configuration.write'), (1, 'users.manage'),
    (2, 'configuration.read'), (2, 'tenants.deploy');
