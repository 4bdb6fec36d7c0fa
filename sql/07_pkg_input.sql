-- pkg_input reads a label from the museum's collection database that holds it.
-- i_schemaname names that database's schema (DBConnection.GetSchemaName in the program); it is
-- checked with DBMS_ASSERT, and every value is bound. Each collection database has the table LABELS
-- (label id, museum, collection, taxon name, label data) and grants SELECT on it to
-- RALLEREX_BOTANIKK_LOAN; stubs/collection_databases.sql stands in for them where they are missing.

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_input is
  -- The label's current taxon name, or NULL when there is no such label.
  function GetTaxonName(i_labelid    in varchar2,
                        i_collection in varchar2,
                        i_museum     in varchar2,
                        i_schemaname in varchar2) return varchar2;
  -- The label's data as one tab-separated line: label id, taxon name, label data.
  function getLableDateFromObject(i_labelid    in varchar2,
                                  i_collection in varchar2,
                                  i_museum     in varchar2,
                                  i_schemaname in varchar2) return varchar2;
end pkg_input;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_input is
  function GetTaxonName(i_labelid    in varchar2,
                        i_collection in varchar2,
                        i_museum     in varchar2,
                        i_schemaname in varchar2) return varchar2 is
    l_taxon_name varchar2(512);
  begin
    execute immediate 'select taxon_name from ' || dbms_assert.schema_name(i_schemaname) || '.labels'
                   || ' where label_id = :label_id and collection = :collection and museum = :museum'
       into l_taxon_name
      using i_labelid, i_collection, i_museum;
    return l_taxon_name;
  exception
    when no_data_found then
      return null;
  end GetTaxonName;

  function getLableDateFromObject(i_labelid    in varchar2,
                                  i_collection in varchar2,
                                  i_museum     in varchar2,
                                  i_schemaname in varchar2) return varchar2 is
    l_line varchar2(4000);
  begin
    execute immediate 'select label_id || chr(9) || taxon_name || chr(9) || label_data from '
                   || dbms_assert.schema_name(i_schemaname) || '.labels'
                   || ' where label_id = :label_id and collection = :collection and museum = :museum'
       into l_line
      using i_labelid, i_collection, i_museum;
    return l_line;
  exception
    when no_data_found then
      return null;
  end getLableDateFromObject;
end pkg_input;
/

grant execute on RALLEREX_BOTANIKK_LOAN.pkg_input to botanikk_loan_user;
