-- Sample WordFrame databases for the SQL Server stand-in (sqlserver.py), which runs this SQLite SQL once
-- when a database named below is missing. Each "-- database: NAME" line starts one database; $PORT$ and
-- $SA_PASSWORD$ are replaced by the stand-in's start options. Declared column types are the SQL Server
-- types the stand-in sends back ("nvarchar(max)" is quoted, as SQLite reads no (max)). Stored procedures
-- are rows of __procs: SQLite SQL with :parameters.
-- The .dll rows hold a few placeholder bytes standing in for the site and core assemblies.

-- database: WordFrameCore
CREATE TABLE wf_sql_connection_string(wf_sql_connection_string_id uniqueidentifier PRIMARY KEY, name nvarchar(256), connection_string "nvarchar(max)");
CREATE TABLE wf_application(wf_application_id uniqueidentifier PRIMARY KEY, name nvarchar(256), wf_sql_connection_string_id uniqueidentifier, sql_database_name nvarchar(128));
CREATE TABLE wf_setting(wf_setting_id uniqueidentifier PRIMARY KEY, name nvarchar(256));
CREATE TABLE wf_setting_value(wf_setting_value_id uniqueidentifier PRIMARY KEY, wf_setting_id uniqueidentifier, value "nvarchar(max)");
CREATE TABLE wf_sys_repository(wf_sys_repository_id uniqueidentifier PRIMARY KEY, path nvarchar(1024), name nvarchar(256), extension nvarchar(32), content "varbinary(max)", modified_on datetime);
CREATE TABLE wf_server(wf_server_id uniqueidentifier PRIMARY KEY, name nvarchar(256), wf_server_update_status_id int);
CREATE TABLE wf_server_compile_file(wf_server_compile_file_id uniqueidentifier PRIMARY KEY, wf_server_id uniqueidentifier, file_name nvarchar(512), content "varbinary(max)");
CREATE TABLE wf_cache_data(wf_cache_data_id uniqueidentifier PRIMARY KEY, cache_key nvarchar(512), data "varbinary(max)", expires_on datetime);
CREATE TABLE wf_session(wf_session_id uniqueidentifier PRIMARY KEY, data "varbinary(max)", expires_on datetime);
CREATE TABLE wf_web_state(wf_web_state_id uniqueidentifier PRIMARY KEY, data "varbinary(max)");
CREATE TABLE wf_software_account(wf_software_account_id uniqueidentifier PRIMARY KEY, name nvarchar(256));
CREATE TABLE wf_software_license(wf_software_license_id uniqueidentifier PRIMARY KEY, license_key nvarchar(256), active bit);

INSERT INTO wf_sql_connection_string VALUES
 ('11111111-1111-1111-1111-111111111111', 'Core', 'Data Source=127.0.0.1,$PORT$;Initial Catalog=WordFrameCore;User ID=sa;Password=$SA_PASSWORD$;'),
 ('22222222-2222-2222-2222-222222222222', 'Site', 'Data Source=127.0.0.1,$PORT$;Initial Catalog=WordFrameSite;User ID=sa;Password=$SA_PASSWORD$;');
INSERT INTO wf_application VALUES
 ('BBBBBBBB-BBBB-BBBB-BBBB-BBBBBBBBBBBB', 'WordFrame Core', '11111111-1111-1111-1111-111111111111', 'WordFrameCore'),
 ('AAAAAAAA-AAAA-AAAA-AAAA-AAAAAAAAAAAA', 'WordFrame Site', '22222222-2222-2222-2222-222222222222', 'WordFrameSite');
INSERT INTO wf_setting VALUES ('C0000000-0000-0000-0000-000000000001', 'SiteRoot'), ('C0000000-0000-0000-0000-000000000002', 'CoreRoot');
INSERT INTO wf_setting_value VALUES
 ('D0000000-0000-0000-0000-000000000001', 'C0000000-0000-0000-0000-000000000001', '<value>http://localhost/</value>'),
 ('D0000000-0000-0000-0000-000000000002', 'C0000000-0000-0000-0000-000000000002', '<value>http://localhost:8080/</value>');
INSERT INTO wf_server VALUES ('E0000000-0000-0000-0000-000000000001', 'WEB01', 1);
INSERT INTO wf_server_compile_file VALUES ('E1000000-0000-0000-0000-000000000001', 'E0000000-0000-0000-0000-000000000001', 'App_Code.dll', X'4D5A');
INSERT INTO wf_cache_data VALUES ('E2000000-0000-0000-0000-000000000001', 'menu', X'00', '2030-01-01 00:00:00');
INSERT INTO wf_session VALUES ('E3000000-0000-0000-0000-000000000001', X'00', '2030-01-01 00:00:00');
INSERT INTO wf_web_state VALUES ('E4000000-0000-0000-0000-000000000001', X'00');
INSERT INTO wf_software_account VALUES ('E5000000-0000-0000-0000-000000000001', 'scheduler');
INSERT INTO wf_software_license VALUES ('E6000000-0000-0000-0000-000000000001', 'DEMO-0000', 1);

INSERT INTO wf_sys_repository VALUES
 ('F0000000-0000-0000-0000-000000000001', '/fs/site/', 'web.config.template', '.template', CAST('<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <system.web>
    <compilation debug="false" targetFramework="4.0" />
    <machineKey validationKey="AutoGenerate,IsolateApps" decryptionKey="AutoGenerate,IsolateApps" validation="SHA1" decryption="AES" />
  </system.web>
</configuration>
' AS BLOB), '2024-01-01 00:00:00'),
 ('F0000000-0000-0000-0000-000000000002', '/fs/site/', 'wfi.config.template', '.template', CAST('<?xml version="1.0" encoding="utf-8"?>
<wordframe>
  <database connectionString="$$$SQL_CONNECTION_STRING$$$" />
</wordframe>
' AS BLOB), '2024-01-01 00:00:00'),
 ('F0000000-0000-0000-0000-000000000003', '/fs/site/', 'LanteDex.WordFrame.Site.dll', '.dll', X'4D5A90000300000004000000FFFF0000', '2024-01-01 00:00:00'),
 ('F0000000-0000-0000-0000-000000000004', '/fs/core/', 'web.config.template', '.template', CAST('<?xml version="1.0" encoding="utf-8"?>
<configuration>
  <system.web>
    <compilation debug="false" targetFramework="4.0" />
  </system.web>
</configuration>
' AS BLOB), '2024-01-01 00:00:00'),
 ('F0000000-0000-0000-0000-000000000005', '/fs/core/', 'wfi.config.template', '.template', CAST('<?xml version="1.0" encoding="utf-8"?>
<wordframe core="true">
  <database connectionString="$$$SQL_CONNECTION_STRING$$$" />
</wordframe>
' AS BLOB), '2024-01-01 00:00:00'),
 ('F0000000-0000-0000-0000-000000000006', '/fs/core/', 'LanteDex.WordFrame.Core.dll', '.dll', X'4D5A90000300000004000000FFFF0000', '2024-01-01 00:00:00');

INSERT INTO __procs VALUES
 ('wfc_sys_repository_file_by_path_and_ext_sel', 'SELECT wf_sys_repository_id, path, name, extension, modified_on FROM wf_sys_repository WHERE path = :path AND extension = :extension ORDER BY name'),
 ('wfc_sys_repository_file_sel', 'SELECT wf_sys_repository_id, name, content FROM wf_sys_repository WHERE wf_sys_repository_id = :wf_sys_repository_id');

-- database: WordFrameSite
CREATE TABLE wf_page(wf_page_id uniqueidentifier PRIMARY KEY, title nvarchar(256), body "nvarchar(max)", published bit, modified_on datetime);
INSERT INTO wf_page VALUES
 ('A1000000-0000-0000-0000-000000000001', 'Home', '<h1>Welcome</h1>', 1, '2024-01-01 00:00:00'),
 ('A1000000-0000-0000-0000-000000000002', 'About', '<p>About us</p>', 1, '2024-01-01 00:00:00');
