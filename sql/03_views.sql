-- The views of RALLEREX_BOTANIKK_LOAN that the program reads. The heading views and v_loan
-- show the loans of the current collection only: the collection stored for USER by
-- pkg_role_admin.ins_login.

create or replace view RALLEREX_BOTANIKK_LOAN.v_museum as
select museum_id, museum_name
  from RALLEREX_BOTANIKK_LOAN.museum;

create or replace view RALLEREX_BOTANIKK_LOAN.v_collection as
select collection_id, collection_name, museum_id
  from RALLEREX_BOTANIKK_LOAN.collection;

create or replace view RALLEREX_BOTANIKK_LOAN.v_herbarium as
select herbarium_id, herb, curator_last_name, curator_first_name, name_of_institution,
       address, email, phone, fax
  from RALLEREX_BOTANIKK_LOAN.herbarium;

create or replace view RALLEREX_BOTANIKK_LOAN.v_loan_out_heading as
select lo.loan_out_heading_id, lo.loan_out_head, lo.herbarium_id, hb.herb,
       lo.receiving_curator_last_name, lo.receiving_curator_first_name, lo.attention,
       lo.date_of_loan, lo.date_of_complete_return, lo.comment_loan_form,
       lo.comment_herbarium_staff, lo.reminder_date
  from RALLEREX_BOTANIKK_LOAN.loan_out_heading lo
  left join RALLEREX_BOTANIKK_LOAN.herbarium hb on hb.herbarium_id = lo.herbarium_id
 where lo.collection_id = (select ul.collection_id
                             from RALLEREX_BOTANIKK_LOAN.user_login ul
                            where ul.user_name = user);

create or replace view RALLEREX_BOTANIKK_LOAN.V_LOAN_OUT_HEADING_SEARCH as
select lo.*, sm.taxon_name_specimens, sp.taxon_name_species
  from RALLEREX_BOTANIKK_LOAN.v_loan_out_heading lo
  left join (select loan_out_heading_id,
                    listagg(taxon_name_loan_time, ', ') within group (order by taxon_name_loan_time) taxon_name_specimens
               from (select distinct loan_out_heading_id, taxon_name_loan_time
                       from RALLEREX_BOTANIKK_LOAN.loan_out_specimens)
              group by loan_out_heading_id) sm on sm.loan_out_heading_id = lo.loan_out_heading_id
  left join (select loan_out_heading_id,
                    listagg(taxon_name_loan_time, ', ') within group (order by taxon_name_loan_time) taxon_name_species
               from RALLEREX_BOTANIKK_LOAN.loan_out_species
              group by loan_out_heading_id) sp on sp.loan_out_heading_id = lo.loan_out_heading_id;

create or replace view RALLEREX_BOTANIKK_LOAN.v_loan_in_heading as
select li.loan_in_heading_id, li.loan_in_head, li.herbarium_id, hb.herb,
       li.loan_number_other_museum, li.attention, li.date_of_loan, li.date_of_complete_return,
       li.comment_loan_form, li.comment_herbarium_staff, li.sending_curator_last_name,
       li.sending_curator_first_name, li.reminder_date
  from RALLEREX_BOTANIKK_LOAN.loan_in_heading li
  left join RALLEREX_BOTANIKK_LOAN.herbarium hb on hb.herbarium_id = li.herbarium_id
 where li.collection_id = (select ul.collection_id
                             from RALLEREX_BOTANIKK_LOAN.user_login ul
                            where ul.user_name = user);

create or replace view RALLEREX_BOTANIKK_LOAN.V_LOAN_IN_HEADING_SEARCH as
select li.*, sp.taxon_name_species
  from RALLEREX_BOTANIKK_LOAN.v_loan_in_heading li
  left join (select loan_in_heading_id,
                    listagg(taxon_name_loan_time, ', ') within group (order by taxon_name_loan_time) taxon_name_species
               from RALLEREX_BOTANIKK_LOAN.loan_in_species
              group by loan_in_heading_id) sp on sp.loan_in_heading_id = li.loan_in_heading_id;

create or replace view RALLEREX_BOTANIKK_LOAN.v_exchange_and_gift as
select eg.exchange_and_gift_id, eg.herbarium_id, hb.herb, eg.date_of_execution,
       eg.number_of_specimens, eg.type_of_exchange, eg.in_and_out, eg.line_text,
       eg.text_of_exch_paper, eg.comment_herbarium_staff, eg.curator_last_name,
       eg.curator_first_name
  from RALLEREX_BOTANIKK_LOAN.exchange_and_gift eg
  left join RALLEREX_BOTANIKK_LOAN.herbarium hb on hb.herbarium_id = eg.herbarium_id
 where eg.collection_id = (select ul.collection_id
                             from RALLEREX_BOTANIKK_LOAN.user_login ul
                            where ul.user_name = user);

create or replace view RALLEREX_BOTANIKK_LOAN.V_EXCHANGE_AND_GIFT_SEARCH as
select eg.*, sp.taxon_name_species
  from RALLEREX_BOTANIKK_LOAN.v_exchange_and_gift eg
  left join (select exchange_and_gift_id,
                    listagg(taxon_name_loan_time, ', ') within group (order by taxon_name_loan_time) taxon_name_species
               from RALLEREX_BOTANIKK_LOAN.exchange_and_gift_species
              group by exchange_and_gift_id) sp on sp.exchange_and_gift_id = eg.exchange_and_gift_id;

-- One row a loan out, loan in and exchange/gift of the current collection. Only the id column of
-- the row's own kind is filled, so that selecting a row loads its species and specimens.
create or replace view RALLEREX_BOTANIKK_LOAN.v_loan as
select lo.loan_out_heading_id, cast(null as number) loan_in_heading_id,
       cast(null as number) exchange_and_gift_id, lo.loan_out_heading_id loan_id,
       'Loan out' loan_type, lo.loan_out_head loan_number, lo.herb, lo.date_of_loan,
       lo.date_of_complete_return, lo.comment_herbarium_staff
  from RALLEREX_BOTANIKK_LOAN.v_loan_out_heading lo
union all
select null, li.loan_in_heading_id, null, li.loan_in_heading_id, 'Loan in', li.loan_in_head,
       li.herb, li.date_of_loan, li.date_of_complete_return, li.comment_herbarium_staff
  from RALLEREX_BOTANIKK_LOAN.v_loan_in_heading li
union all
select null, null, eg.exchange_and_gift_id, eg.exchange_and_gift_id,
       decode(eg.type_of_exchange, 'G', 'Gift', 'Exchange'), null, eg.herb,
       eg.date_of_execution, null, eg.comment_herbarium_staff
  from RALLEREX_BOTANIKK_LOAN.v_exchange_and_gift eg;

create or replace view RALLEREX_BOTANIKK_LOAN.v_loan_out_specimens as
select loan_out_specimens_id, label_id, loan_out_heading_id, taxon_name_loan_time,
       part_of_herbarium_loan_time, date_of_loan, date_of_return, comments
  from RALLEREX_BOTANIKK_LOAN.loan_out_specimens;

create or replace view RALLEREX_BOTANIKK_LOAN.v_loan_out_species as
select loan_out_species_id, loan_out_heading_id, number_of_objects_initially,
       taxon_name_loan_time, comments_for_loan_form, part_of_herbarium,
       number_of_objects_still_out
  from RALLEREX_BOTANIKK_LOAN.loan_out_species;

create or replace view RALLEREX_BOTANIKK_LOAN.v_loan_in_species as
select loan_in_species_id, loan_in_heading_id, number_of_specimens_loaned,
       taxon_name_loan_time, comments, no_of_specimens_remaining
  from RALLEREX_BOTANIKK_LOAN.loan_in_species;

create or replace view RALLEREX_BOTANIKK_LOAN.v_exchange_and_gift_species as
select exchange_and_gift_species_id, exchange_and_gift_id, number_of_specimens_loaned,
       taxon_name_loan_time, comments, no_of_specimens_remaining
  from RALLEREX_BOTANIKK_LOAN.exchange_and_gift_species;

-- The settings row of the user who is logged in.
create or replace view RALLEREX_BOTANIKK_LOAN.V_USER_SETTINGS as
select user_settings_id, user_name, address, responsible_curator, no_of_packages, return_in,
       footer_1, footer_2, footer_3, footer_4
  from RALLEREX_BOTANIKK_LOAN.user_settings
 where user_name = user;

grant select on RALLEREX_BOTANIKK_LOAN.v_museum to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_collection to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_herbarium to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_loan_out_heading to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.V_LOAN_OUT_HEADING_SEARCH to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_loan_in_heading to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.V_LOAN_IN_HEADING_SEARCH to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_exchange_and_gift to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.V_EXCHANGE_AND_GIFT_SEARCH to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_loan to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_loan_out_specimens to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_loan_out_species to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_loan_in_species to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.v_exchange_and_gift_species to botanikk_loan_user;
grant select on RALLEREX_BOTANIKK_LOAN.V_USER_SETTINGS to botanikk_loan_user;
