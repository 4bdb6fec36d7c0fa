-- STAND-IN for the museum's collection databases, which are outside this program: in each schema
-- that DBConnection.GetSchemaName names, one plain table of labels that pkg_input reads, granted to
-- RALLEREX_BOTANIKK_LOAN. Install it only where the real collection databases are missing, after
-- the DBA has created those six schema owners (see README.md). The tables start empty.

create table RALLEREX_BOTANIKK_FELLES.labels (
  label_id   varchar2(1000),
  museum     varchar2(10),
  collection varchar2(10),
  taxon_name varchar2(512),
  label_data varchar2(2000),
  primary key (label_id, museum, collection)
);
grant select on RALLEREX_BOTANIKK_FELLES.labels to RALLEREX_BOTANIKK_LOAN;

create table RALLEREX_BOTANIKK_SOPP.labels (
  label_id   varchar2(1000),
  museum     varchar2(10),
  collection varchar2(10),
  taxon_name varchar2(512),
  label_data varchar2(2000),
  primary key (label_id, museum, collection)
);
grant select on RALLEREX_BOTANIKK_SOPP.labels to RALLEREX_BOTANIKK_LOAN;

create table RALLEREX_BOTANIKK_ALGE.labels (
  label_id   varchar2(1000),
  museum     varchar2(10),
  collection varchar2(10),
  taxon_name varchar2(512),
  label_data varchar2(2000),
  primary key (label_id, museum, collection)
);
grant select on RALLEREX_BOTANIKK_ALGE.labels to RALLEREX_BOTANIKK_LOAN;

create table RALLEREX_BOTANIKK_MOSE.labels (
  label_id   varchar2(1000),
  museum     varchar2(10),
  collection varchar2(10),
  taxon_name varchar2(512),
  label_data varchar2(2000),
  primary key (label_id, museum, collection)
);
grant select on RALLEREX_BOTANIKK_MOSE.labels to RALLEREX_BOTANIKK_LOAN;

create table RALLEREX_BOTANIKK_LAV.labels (
  label_id   varchar2(1000),
  museum     varchar2(10),
  collection varchar2(10),
  taxon_name varchar2(512),
  label_data varchar2(2000),
  primary key (label_id, museum, collection)
);
grant select on RALLEREX_BOTANIKK_LAV.labels to RALLEREX_BOTANIKK_LOAN;

create table RALLEREX_ZOOLOGI_ENTOMOLOGI.labels (
  label_id   varchar2(1000),
  museum     varchar2(10),
  collection varchar2(10),
  taxon_name varchar2(512),
  label_data varchar2(2000),
  primary key (label_id, museum, collection)
);
grant select on RALLEREX_ZOOLOGI_ENTOMOLOGI.labels to RALLEREX_BOTANIKK_LOAN;
