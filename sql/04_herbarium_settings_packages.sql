-- The two institution functions and the packages of museum/collection choice, institutions
-- and user settings, in RALLEREX_BOTANIKK_LOAN. No routine commits: the program commits or rolls
-- back its own transaction.

-- The institution's details as one multi-line text, for the "Institution summary" box.
create or replace function RALLEREX_BOTANIKK_LOAN.HERBARIUM_SUMMARY(i_herbarium_id in number)
  return varchar2
is
  l_summary varchar2(4000);
begin
  for hb in (select * from RALLEREX_BOTANIKK_LOAN.herbarium where herbarium_id = i_herbarium_id) loop
    l_summary := hb.herb || chr(10)
              || hb.name_of_institution || chr(10)
              || 'Curator: ' || trim(hb.curator_first_name || ' ' || hb.curator_last_name) || chr(10)
              || hb.address || chr(10)
              || 'E-mail: ' || hb.email || chr(10)
              || 'Phone: ' || hb.phone || chr(10)
              || 'Fax: ' || hb.fax;
  end loop;
  return l_summary;
end;
/

-- The institution's postal address block for letters: the curator, the institution, its address.
create or replace function RALLEREX_BOTANIKK_LOAN.HERBARIUM_MAIL_ADDRESS(i_herbarium_id in number)
  return varchar2
is
  l_address varchar2(4000);
begin
  for hb in (select * from RALLEREX_BOTANIKK_LOAN.herbarium where herbarium_id = i_herbarium_id) loop
    l_address := trim(hb.curator_first_name || ' ' || hb.curator_last_name);
    if l_address is not null then
      l_address := l_address || chr(10);
    end if;
    l_address := l_address || hb.name_of_institution || chr(10) || hb.address;
  end loop;
  return l_address;
end;
/

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_role_admin is
  -- Stores the museum and collection that USER has chosen: the current collection.
  procedure ins_login(i_museum_id in number, i_collection_id in number);
end pkg_role_admin;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_role_admin is
  procedure ins_login(i_museum_id in number, i_collection_id in number) is
  begin
    merge into RALLEREX_BOTANIKK_LOAN.user_login ul
    using (select user user_name from dual) cu
       on (ul.user_name = cu.user_name)
     when matched then
       update set ul.museum_id = i_museum_id, ul.collection_id = i_collection_id
     when not matched then
       insert (user_name, museum_id, collection_id)
       values (cu.user_name, i_museum_id, i_collection_id);
  end ins_login;
end pkg_role_admin;
/

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_herbarium is
  function ins_herbarium(i_herbarium_id        in out number,
                         i_herb                in varchar2,
                         i_curator_last_name   in varchar2,
                         i_curator_first_name  in varchar2,
                         i_name_of_institution in varchar2,
                         i_address             in varchar2,
                         i_email               in varchar2,
                         i_phone               in varchar2,
                         i_fax                 in varchar2) return number;
  procedure upd_herbarium(i_herbarium_id        in number,
                          i_herb                in varchar2,
                          i_curator_last_name   in varchar2,
                          i_curator_first_name  in varchar2,
                          i_name_of_institution in varchar2,
                          i_address             in varchar2,
                          i_email               in varchar2,
                          i_phone               in varchar2,
                          i_fax                 in varchar2);
  procedure del_herbarium(i_herbarium_id in number);
end pkg_herbarium;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_herbarium is
  function ins_herbarium(i_herbarium_id        in out number,
                         i_herb                in varchar2,
                         i_curator_last_name   in varchar2,
                         i_curator_first_name  in varchar2,
                         i_name_of_institution in varchar2,
                         i_address             in varchar2,
                         i_email               in varchar2,
                         i_phone               in varchar2,
                         i_fax                 in varchar2) return number is
  begin
    i_herbarium_id := RALLEREX_BOTANIKK_LOAN.herbarium_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.herbarium
      (herbarium_id, herb, curator_last_name, curator_first_name, name_of_institution,
       address, email, phone, fax)
    values
      (i_herbarium_id, i_herb, i_curator_last_name, i_curator_first_name, i_name_of_institution,
       i_address, i_email, i_phone, i_fax);
    return i_herbarium_id;
  end ins_herbarium;

  procedure upd_herbarium(i_herbarium_id        in number,
                          i_herb                in varchar2,
                          i_curator_last_name   in varchar2,
                          i_curator_first_name  in varchar2,
                          i_name_of_institution in varchar2,
                          i_address             in varchar2,
                          i_email               in varchar2,
                          i_phone               in varchar2,
                          i_fax                 in varchar2) is
  begin
    update RALLEREX_BOTANIKK_LOAN.herbarium
       set herb = i_herb,
           curator_last_name = i_curator_last_name,
           curator_first_name = i_curator_first_name,
           name_of_institution = i_name_of_institution,
           address = i_address,
           email = i_email,
           phone = i_phone,
           fax = i_fax
     where herbarium_id = i_herbarium_id;
  end upd_herbarium;

  procedure del_herbarium(i_herbarium_id in number) is
  begin
    delete from RALLEREX_BOTANIKK_LOAN.herbarium where herbarium_id = i_herbarium_id;
  end del_herbarium;
end pkg_herbarium;
/

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_g_user_settings is
  -- The new row is USER's.
  function ins_user_settings(i_user_settings_id    in out number,
                             i_address             in varchar2,
                             i_responsible_curator in varchar2,
                             i_no_of_packages      in number,
                             i_return_in           in varchar2,
                             i_footer_1            in varchar2,
                             i_footer_2            in varchar2,
                             i_footer_3            in varchar2,
                             i_footer_4            in varchar2) return number;
  procedure upd_user_settings(i_user_settings_id    in number,
                              i_address             in varchar2,
                              i_responsible_curator in varchar2,
                              i_no_of_packages      in number,
                              i_return_in           in varchar2,
                              i_user_name           in varchar2,
                              i_footer_1            in varchar2,
                              i_footer_2            in varchar2,
                              i_footer_3            in varchar2,
                              i_footer_4            in varchar2);
  procedure del_user_settings(i_user_settings_id in number);
end pkg_g_user_settings;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_g_user_settings is
  function ins_user_settings(i_user_settings_id    in out number,
                             i_address             in varchar2,
                             i_responsible_curator in varchar2,
                             i_no_of_packages      in number,
                             i_return_in           in varchar2,
                             i_footer_1            in varchar2,
                             i_footer_2            in varchar2,
                             i_footer_3            in varchar2,
                             i_footer_4            in varchar2) return number is
  begin
    i_user_settings_id := RALLEREX_BOTANIKK_LOAN.user_settings_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.user_settings
      (user_settings_id, user_name, address, responsible_curator, no_of_packages, return_in,
       footer_1, footer_2, footer_3, footer_4)
    values
      (i_user_settings_id, user, i_address, i_responsible_curator, i_no_of_packages, i_return_in,
       i_footer_1, i_footer_2, i_footer_3, i_footer_4);
    return i_user_settings_id;
  end ins_user_settings;

  procedure upd_user_settings(i_user_settings_id    in number,
                              i_address             in varchar2,
                              i_responsible_curator in varchar2,
                              i_no_of_packages      in number,
                              i_return_in           in varchar2,
                              i_user_name           in varchar2,
                              i_footer_1            in varchar2,
                              i_footer_2            in varchar2,
                              i_footer_3            in varchar2,
                              i_footer_4            in varchar2) is
  begin
    update RALLEREX_BOTANIKK_LOAN.user_settings
       set address = i_address,
           responsible_curator = i_responsible_curator,
           no_of_packages = i_no_of_packages,
           return_in = i_return_in,
           user_name = i_user_name,
           footer_1 = i_footer_1,
           footer_2 = i_footer_2,
           footer_3 = i_footer_3,
           footer_4 = i_footer_4
     where user_settings_id = i_user_settings_id;
  end upd_user_settings;

  procedure del_user_settings(i_user_settings_id in number) is
  begin
    delete from RALLEREX_BOTANIKK_LOAN.user_settings where user_settings_id = i_user_settings_id;
  end del_user_settings;
end pkg_g_user_settings;
/

grant execute on RALLEREX_BOTANIKK_LOAN.HERBARIUM_SUMMARY to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.HERBARIUM_MAIL_ADDRESS to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_role_admin to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_herbarium to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_g_user_settings to botanikk_loan_user;
