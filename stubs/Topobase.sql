-- Stand-in for the host program's own tables in a document's database (the host is not here):
-- the document's DM codes and the state of its topologies, which the stand-in in stubs/ reads.
CREATE TABLE TB_DMCODES (CODE VARCHAR(50) NOT NULL);
CREATE TABLE TB_TOPOLOGY (NAME VARCHAR(50) NOT NULL PRIMARY KEY, INITIALIZED TINYINT(1) NOT NULL DEFAULT 0);
