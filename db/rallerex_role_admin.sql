-- The RALLEREX_ROLE_ADMIN schema that Roleadmin reads and calls.
-- Run once in SQL*Plus connected AS SYSDBA to the database that Roleadmin logs in to
-- (in a multitenant database, to its pluggable database), for example:
--   sqlplus sys@proddb.example as sysdba @db/rallerex_role_admin.sql
-- It asks for admin_user, the Oracle user who logs in to Roleadmin.
-- The populate procedures fill ordinary tables from the data dictionary and commit,
-- so the views show them on the program's next connection.

CREATE USER rallerex_role_admin NO AUTHENTICATION;

-- Direct grants: views and definer's-rights packages see no privileges held through a role.
-- v_roles is granted on to admin_user, so its dictionary view needs the grant option.
GRANT SELECT ON sys.dba_users TO rallerex_role_admin;
GRANT SELECT ON sys.dba_roles TO rallerex_role_admin WITH GRANT OPTION;
GRANT SELECT ON sys.dba_role_privs TO rallerex_role_admin;
GRANT GRANT ANY ROLE TO rallerex_role_admin;
GRANT UNLIMITED TABLESPACE TO rallerex_role_admin;

-- NAME is the person's name, filled in by the DBA with UPDATE.
CREATE TABLE rallerex_role_admin.role_admin_users (
  oracle_user VARCHAR2(128) PRIMARY KEY,
  name        VARCHAR2(200)
);

CREATE TABLE rallerex_role_admin.role_admin_grants (
  oracle_user VARCHAR2(128) NOT NULL,
  role        VARCHAR2(128) NOT NULL,
  PRIMARY KEY (oracle_user, role)
);

CREATE OR REPLACE VIEW rallerex_role_admin.v_roles AS
  SELECT r.role FROM sys.dba_roles r;

CREATE OR REPLACE VIEW rallerex_role_admin.v_all_users_view AS
  SELECT u.oracle_user, u.name FROM rallerex_role_admin.role_admin_users u;

CREATE OR REPLACE VIEW rallerex_role_admin.v_all_users AS
  SELECT g.role, g.oracle_user, u.name
    FROM rallerex_role_admin.role_admin_grants g
    LEFT JOIN rallerex_role_admin.role_admin_users u ON u.oracle_user = g.oracle_user;

CREATE OR REPLACE VIEW rallerex_role_admin.v_roles_for_user AS
  SELECT g.oracle_user AS user_id, g.role FROM rallerex_role_admin.role_admin_grants g;

CREATE OR REPLACE PACKAGE rallerex_role_admin.pkg_role_admin AS
  PROCEDURE populate_all_users;
  PROCEDURE populate_role_user(i_role IN VARCHAR2);
  PROCEDURE populate_roles_for_user(i_user IN VARCHAR2);
  PROCEDURE grant_role(i_user IN VARCHAR2, i_role IN VARCHAR2);
  PROCEDURE revoke_role(i_user IN VARCHAR2, i_role IN VARCHAR2);
END pkg_role_admin;
/

CREATE OR REPLACE PACKAGE BODY rallerex_role_admin.pkg_role_admin AS

  -- Adds the users it lacks and removes those gone; names already filled in stay.
  PROCEDURE populate_all_users IS
  BEGIN
    DELETE FROM role_admin_users u
     WHERE u.oracle_user NOT IN (SELECT d.username FROM sys.dba_users d);
    INSERT INTO role_admin_users (oracle_user)
      SELECT d.username FROM sys.dba_users d
       WHERE d.username NOT IN (SELECT u.oracle_user FROM role_admin_users u);
    COMMIT;
  END populate_all_users;

  -- Only users are kept: a role can be granted to another role too.
  PROCEDURE populate_role_user(i_role IN VARCHAR2) IS
  BEGIN
    DELETE FROM role_admin_grants g WHERE g.role = i_role;
    INSERT INTO role_admin_grants (oracle_user, role)
      SELECT DISTINCT p.grantee, p.granted_role FROM sys.dba_role_privs p
       WHERE p.granted_role = i_role
         AND p.grantee IN (SELECT d.username FROM sys.dba_users d);
    COMMIT;
  END populate_role_user;

  PROCEDURE populate_roles_for_user(i_user IN VARCHAR2) IS
  BEGIN
    DELETE FROM role_admin_grants g WHERE g.oracle_user = i_user;
    INSERT INTO role_admin_grants (oracle_user, role)
      SELECT DISTINCT p.grantee, p.granted_role FROM sys.dba_role_privs p
       WHERE p.grantee = i_user;
    COMMIT;
  END populate_roles_for_user;

  -- Names cannot be bound in GRANT and REVOKE, so they are quoted as they are.
  PROCEDURE grant_role(i_user IN VARCHAR2, i_role IN VARCHAR2) IS
  BEGIN
    EXECUTE IMMEDIATE 'GRANT ' || DBMS_ASSERT.ENQUOTE_NAME(i_role, FALSE)
                      || ' TO ' || DBMS_ASSERT.ENQUOTE_NAME(i_user, FALSE);
  END grant_role;

  PROCEDURE revoke_role(i_user IN VARCHAR2, i_role IN VARCHAR2) IS
  BEGIN
    EXECUTE IMMEDIATE 'REVOKE ' || DBMS_ASSERT.ENQUOTE_NAME(i_role, FALSE)
                      || ' FROM ' || DBMS_ASSERT.ENQUOTE_NAME(i_user, FALSE);
  END revoke_role;

END pkg_role_admin;
/

-- The administrator who uses Roleadmin. GRANT ANY ROLE is for the program's own direct GRANT.
GRANT SELECT ON rallerex_role_admin.v_roles TO &&admin_user;
GRANT SELECT ON rallerex_role_admin.v_all_users_view TO &&admin_user;
GRANT SELECT ON rallerex_role_admin.v_all_users TO &&admin_user;
GRANT SELECT ON rallerex_role_admin.v_roles_for_user TO &&admin_user;
GRANT EXECUTE ON rallerex_role_admin.pkg_role_admin TO &&admin_user;
GRANT GRANT ANY ROLE TO &&admin_user;
