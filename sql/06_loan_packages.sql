-- The loan packages of RALLEREX_BOTANIKK_LOAN. A new heading goes under the user's current
-- museum and collection (pkg_role_admin.ins_login). No routine commits: the program commits or
-- rolls back its own transaction.

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_loan_out_heading is
  -- A NULL head takes the collection's outgoing prefix and next number, and a NULL reminder date
  -- the date of loan plus the collection's default offset, where those are set.
  function ins_loan_out_heading(i_loan_id                      in out number,
                                i_loan_out_head                in varchar2,
                                i_herbarium_id                 in number,
                                i_receiving_curator_last_name  in varchar2,
                                i_receiving_curator_first_name in varchar2,
                                i_attention                    in varchar2,
                                i_date_of_loan                 in date,
                                i_date_of_complete_return      in date,
                                i_comment_loan_form            in varchar2,
                                i_comment_herbarium_staff      in varchar2,
                                i_reminder_date                in date) return number;
  procedure upd_loan_out_heading(i_loan_id                      in number,
                                 i_loan_out_head                in varchar2,
                                 i_herbarium_id                 in number,
                                 i_receiving_curator_last_name  in varchar2,
                                 i_receiving_curator_first_name in varchar2,
                                 i_attention                    in varchar2,
                                 i_date_of_loan                 in date,
                                 i_date_of_complete_return      in date,
                                 i_comment_loan_form            in varchar2,
                                 i_comment_herbarium_staff      in varchar2,
                                 i_reminder_date                in date);
end pkg_loan_out_heading;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_loan_out_heading is
  function ins_loan_out_heading(i_loan_id                      in out number,
                                i_loan_out_head                in varchar2,
                                i_herbarium_id                 in number,
                                i_receiving_curator_last_name  in varchar2,
                                i_receiving_curator_first_name in varchar2,
                                i_attention                    in varchar2,
                                i_date_of_loan                 in date,
                                i_date_of_complete_return      in date,
                                i_comment_loan_form            in varchar2,
                                i_comment_herbarium_staff      in varchar2,
                                i_reminder_date                in date) return number is
    l_museum_id     number;
    l_collection_id number;
    l_head          RALLEREX_BOTANIKK_LOAN.loan_out_heading.loan_out_head%type := i_loan_out_head;
    l_reminder_date date := i_reminder_date;
  begin
    select museum_id, collection_id
      into l_museum_id, l_collection_id
      from RALLEREX_BOTANIKK_LOAN.user_login
     where user_name = user;

    for cs in (select * from RALLEREX_BOTANIKK_LOAN.collection_settings
                where collection_id = l_collection_id for update) loop
      if l_head is null and cs.seq_number_outgoing is not null then
        l_head := cs.seq_prefix_outgoing || cs.seq_number_outgoing;
        update RALLEREX_BOTANIKK_LOAN.collection_settings
           set seq_number_outgoing = seq_number_outgoing + 1
         where collection_settings_id = cs.collection_settings_id;
      end if;
      if l_reminder_date is null and cs.default_reminder_offset_days is not null then
        l_reminder_date := i_date_of_loan + cs.default_reminder_offset_days;
      end if;
    end loop;

    i_loan_id := RALLEREX_BOTANIKK_LOAN.loan_out_heading_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.loan_out_heading
      (loan_out_heading_id, museum_id, collection_id, loan_out_head, herbarium_id,
       receiving_curator_last_name, receiving_curator_first_name, attention, date_of_loan,
       date_of_complete_return, comment_loan_form, comment_herbarium_staff, reminder_date)
    values
      (i_loan_id, l_museum_id, l_collection_id, l_head, i_herbarium_id,
       i_receiving_curator_last_name, i_receiving_curator_first_name, i_attention, i_date_of_loan,
       i_date_of_complete_return, i_comment_loan_form, i_comment_herbarium_staff, l_reminder_date);
    return i_loan_id;
  end ins_loan_out_heading;

  procedure upd_loan_out_heading(i_loan_id                      in number,
                                 i_loan_out_head                in varchar2,
                                 i_herbarium_id                 in number,
                                 i_receiving_curator_last_name  in varchar2,
                                 i_receiving_curator_first_name in varchar2,
                                 i_attention                    in varchar2,
                                 i_date_of_loan                 in date,
                                 i_date_of_complete_return      in date,
                                 i_comment_loan_form            in varchar2,
                                 i_comment_herbarium_staff      in varchar2,
                                 i_reminder_date                in date) is
  begin
    update RALLEREX_BOTANIKK_LOAN.loan_out_heading
       set loan_out_head = i_loan_out_head,
           herbarium_id = i_herbarium_id,
           receiving_curator_last_name = i_receiving_curator_last_name,
           receiving_curator_first_name = i_receiving_curator_first_name,
           attention = i_attention,
           date_of_loan = i_date_of_loan,
           date_of_complete_return = i_date_of_complete_return,
           comment_loan_form = i_comment_loan_form,
           comment_herbarium_staff = i_comment_herbarium_staff,
           reminder_date = i_reminder_date
     where loan_out_heading_id = i_loan_id;
  end upd_loan_out_heading;
end pkg_loan_out_heading;
/

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_loan_in_heading is
  -- A NULL head takes the collection's incoming prefix and next number, and a NULL reminder date
  -- the date of loan plus the collection's default offset, where those are set.
  function ins_loan_in_heading(i_loan_id                    in out number,
                               i_loan_in_head               in varchar2,
                               i_herbarium_id               in number,
                               i_loan_number_other_museum   in varchar2,
                               i_attention                  in varchar2,
                               i_date_of_loan               in date,
                               i_date_of_complete_return    in date,
                               i_comment_loan_form          in varchar2,
                               i_comment_herbarium_staff    in varchar2,
                               i_sending_curator_last_name  in varchar2,
                               i_sending_curator_first_name in varchar2,
                               i_reminder_date              in date) return number;
  procedure upd_loan_in_heading(i_loan_id                    in number,
                                i_loan_in_head               in varchar2,
                                i_herbarium_id               in number,
                                i_loan_number_other_museum   in varchar2,
                                i_attention                  in varchar2,
                                i_date_of_loan               in date,
                                i_date_of_complete_return    in date,
                                i_comment_loan_form          in varchar2,
                                i_comment_herbarium_staff    in varchar2,
                                i_sending_curator_last_name  in varchar2,
                                i_sending_curator_first_name in varchar2,
                                i_reminder_date              in date);
end pkg_loan_in_heading;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_loan_in_heading is
  function ins_loan_in_heading(i_loan_id                    in out number,
                               i_loan_in_head               in varchar2,
                               i_herbarium_id               in number,
                               i_loan_number_other_museum   in varchar2,
                               i_attention                  in varchar2,
                               i_date_of_loan               in date,
                               i_date_of_complete_return    in date,
                               i_comment_loan_form          in varchar2,
                               i_comment_herbarium_staff    in varchar2,
                               i_sending_curator_last_name  in varchar2,
                               i_sending_curator_first_name in varchar2,
                               i_reminder_date              in date) return number is
    l_museum_id     number;
    l_collection_id number;
    l_head          RALLEREX_BOTANIKK_LOAN.loan_in_heading.loan_in_head%type := i_loan_in_head;
    l_reminder_date date := i_reminder_date;
  begin
    select museum_id, collection_id
      into l_museum_id, l_collection_id
      from RALLEREX_BOTANIKK_LOAN.user_login
     where user_name = user;

    for cs in (select * from RALLEREX_BOTANIKK_LOAN.collection_settings
                where collection_id = l_collection_id for update) loop
      if l_head is null and cs.seq_number_incoming is not null then
        l_head := cs.seq_prefix_incoming || cs.seq_number_incoming;
        update RALLEREX_BOTANIKK_LOAN.collection_settings
           set seq_number_incoming = seq_number_incoming + 1
         where collection_settings_id = cs.collection_settings_id;
      end if;
      if l_reminder_date is null and cs.default_reminder_offset_days is not null then
        l_reminder_date := i_date_of_loan + cs.default_reminder_offset_days;
      end if;
    end loop;

    i_loan_id := RALLEREX_BOTANIKK_LOAN.loan_in_heading_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.loan_in_heading
      (loan_in_heading_id, museum_id, collection_id, loan_in_head, herbarium_id,
       loan_number_other_museum, attention, date_of_loan, date_of_complete_return,
       comment_loan_form, comment_herbarium_staff, sending_curator_last_name,
       sending_curator_first_name, reminder_date)
    values
      (i_loan_id, l_museum_id, l_collection_id, l_head, i_herbarium_id,
       i_loan_number_other_museum, i_attention, i_date_of_loan, i_date_of_complete_return,
       i_comment_loan_form, i_comment_herbarium_staff, i_sending_curator_last_name,
       i_sending_curator_first_name, l_reminder_date);
    return i_loan_id;
  end ins_loan_in_heading;

  procedure upd_loan_in_heading(i_loan_id                    in number,
                                i_loan_in_head               in varchar2,
                                i_herbarium_id               in number,
                                i_loan_number_other_museum   in varchar2,
                                i_attention                  in varchar2,
                                i_date_of_loan               in date,
                                i_date_of_complete_return    in date,
                                i_comment_loan_form          in varchar2,
                                i_comment_herbarium_staff    in varchar2,
                                i_sending_curator_last_name  in varchar2,
                                i_sending_curator_first_name in varchar2,
                                i_reminder_date              in date) is
  begin
    update RALLEREX_BOTANIKK_LOAN.loan_in_heading
       set loan_in_head = i_loan_in_head,
           herbarium_id = i_herbarium_id,
           loan_number_other_museum = i_loan_number_other_museum,
           attention = i_attention,
           date_of_loan = i_date_of_loan,
           date_of_complete_return = i_date_of_complete_return,
           comment_loan_form = i_comment_loan_form,
           comment_herbarium_staff = i_comment_herbarium_staff,
           sending_curator_last_name = i_sending_curator_last_name,
           sending_curator_first_name = i_sending_curator_first_name,
           reminder_date = i_reminder_date
     where loan_in_heading_id = i_loan_id;
  end upd_loan_in_heading;
end pkg_loan_in_heading;
/

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_exchange_and_gift is
  function ins_exchange_and_gift(i_loan_id                 in out number,
                                 i_herbarium_id            in number,
                                 i_date_of_execution       in date,
                                 i_number_of_specimens     in number,
                                 i_type_of_exchange        in varchar2,
                                 i_in_and_out              in varchar2,
                                 i_line_text               in varchar2,
                                 i_text_of_exch_paper      in varchar2,
                                 i_comment_herbarium_staff in varchar2,
                                 i_curator_last_name       in varchar2,
                                 i_curator_first_name      in varchar2) return number;
  procedure upd_exchange_and_gift(i_loan_id                 in number,
                                  i_herbarium_id            in number,
                                  i_date_of_execution       in date,
                                  i_number_of_specimens     in number,
                                  i_type_of_exchange        in varchar2,
                                  i_in_and_out              in varchar2,
                                  i_line_text               in varchar2,
                                  i_text_of_exch_paper      in varchar2,
                                  i_comment_herbarium_staff in varchar2,
                                  i_curator_last_name       in varchar2,
                                  i_curator_first_name      in varchar2);
end pkg_exchange_and_gift;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_exchange_and_gift is
  function ins_exchange_and_gift(i_loan_id                 in out number,
                                 i_herbarium_id            in number,
                                 i_date_of_execution       in date,
                                 i_number_of_specimens     in number,
                                 i_type_of_exchange        in varchar2,
                                 i_in_and_out              in varchar2,
                                 i_line_text               in varchar2,
                                 i_text_of_exch_paper      in varchar2,
                                 i_comment_herbarium_staff in varchar2,
                                 i_curator_last_name       in varchar2,
                                 i_curator_first_name      in varchar2) return number is
    l_museum_id     number;
    l_collection_id number;
  begin
    select museum_id, collection_id
      into l_museum_id, l_collection_id
      from RALLEREX_BOTANIKK_LOAN.user_login
     where user_name = user;

    i_loan_id := RALLEREX_BOTANIKK_LOAN.exchange_and_gift_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.exchange_and_gift
      (exchange_and_gift_id, museum_id, collection_id, herbarium_id, date_of_execution,
       number_of_specimens, type_of_exchange, in_and_out, line_text, text_of_exch_paper,
       comment_herbarium_staff, curator_last_name, curator_first_name)
    values
      (i_loan_id, l_museum_id, l_collection_id, i_herbarium_id, i_date_of_execution,
       i_number_of_specimens, i_type_of_exchange, i_in_and_out, i_line_text, i_text_of_exch_paper,
       i_comment_herbarium_staff, i_curator_last_name, i_curator_first_name);
    return i_loan_id;
  end ins_exchange_and_gift;

  procedure upd_exchange_and_gift(i_loan_id                 in number,
                                  i_herbarium_id            in number,
                                  i_date_of_execution       in date,
                                  i_number_of_specimens     in number,
                                  i_type_of_exchange        in varchar2,
                                  i_in_and_out              in varchar2,
                                  i_line_text               in varchar2,
                                  i_text_of_exch_paper      in varchar2,
                                  i_comment_herbarium_staff in varchar2,
                                  i_curator_last_name       in varchar2,
                                  i_curator_first_name      in varchar2) is
  begin
    update RALLEREX_BOTANIKK_LOAN.exchange_and_gift
       set herbarium_id = i_herbarium_id,
           date_of_execution = i_date_of_execution,
           number_of_specimens = i_number_of_specimens,
           type_of_exchange = i_type_of_exchange,
           in_and_out = i_in_and_out,
           line_text = i_line_text,
           text_of_exch_paper = i_text_of_exch_paper,
           comment_herbarium_staff = i_comment_herbarium_staff,
           curator_last_name = i_curator_last_name,
           curator_first_name = i_curator_first_name
     where exchange_and_gift_id = i_loan_id;
  end upd_exchange_and_gift;
end pkg_exchange_and_gift;
/

-- The species of a loan out follow its specimens: adding a specimen adds one object to the loan's
-- species row of the same taxon (creating that row), returning it (DATE_OF_RETURN set) takes one off
-- NUMBER_OF_OBJECTS_STILL_OUT and clearing the date puts it back, deleting it takes it off that row,
-- and a row left with no objects goes. Other species rows are kept as they are.
create or replace package RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_specimens is
  function ins_loan_out_specimens(i_loan_out_specimens_id       in out number,
                                  i_label_id                    in varchar2,
                                  i_loan_out_heading_id         in number,
                                  i_taxon_name_loan_time        in varchar2,
                                  i_part_of_herbarium_loan_time in varchar2,
                                  i_date_of_loan                in date,
                                  i_date_of_return              in date,
                                  i_comments                    in varchar2) return number;
  procedure upd_loan_out_specimens(i_loan_out_specimens_id       in number,
                                   i_label_id                    in varchar2,
                                   i_loan_out_heading_id         in number,
                                   i_taxon_name_loan_time        in varchar2,
                                   i_part_of_herbarium_loan_time in varchar2,
                                   i_date_of_loan                in date,
                                   i_date_of_return              in date,
                                   i_comments                    in varchar2);
  procedure del_loan_out_specimens(i_loan_out_specimens_id in number);
end pkg_g_loan_out_specimens;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_specimens is
  -- Adds i_objects objects, i_still_out of them still out (either may be negative), to the species
  -- row of the loan with that taxon. A missing row is created for objects added; a row left with
  -- no objects after a removal is deleted.
  procedure count_on_species(i_loan_out_heading_id in number,
                             i_taxon_name          in varchar2,
                             i_objects             in number,
                             i_still_out           in number) is
    l_species_id number;
    l_objects    number;
  begin
    for sp in (select loan_out_species_id
                 from RALLEREX_BOTANIKK_LOAN.loan_out_species
                where loan_out_heading_id = i_loan_out_heading_id
                  and decode(taxon_name_loan_time, i_taxon_name, 1, 0) = 1
                order by loan_out_species_id) loop
      l_species_id := sp.loan_out_species_id;
      exit;
    end loop;

    if l_species_id is null then
      if i_objects > 0 then
        insert into RALLEREX_BOTANIKK_LOAN.loan_out_species
          (loan_out_species_id, loan_out_heading_id, number_of_objects_initially,
           taxon_name_loan_time, number_of_objects_still_out)
        values
          (RALLEREX_BOTANIKK_LOAN.loan_out_species_seq.nextval, i_loan_out_heading_id, i_objects,
           i_taxon_name, i_still_out);
      end if;
    else
      update RALLEREX_BOTANIKK_LOAN.loan_out_species
         set number_of_objects_initially = nvl(number_of_objects_initially, 0) + i_objects,
             number_of_objects_still_out = nvl(number_of_objects_still_out, 0) + i_still_out
       where loan_out_species_id = l_species_id
      returning number_of_objects_initially into l_objects;
      if i_objects < 0 and l_objects <= 0 then
        delete from RALLEREX_BOTANIKK_LOAN.loan_out_species where loan_out_species_id = l_species_id;
      end if;
    end if;
  end count_on_species;

  function ins_loan_out_specimens(i_loan_out_specimens_id       in out number,
                                  i_label_id                    in varchar2,
                                  i_loan_out_heading_id         in number,
                                  i_taxon_name_loan_time        in varchar2,
                                  i_part_of_herbarium_loan_time in varchar2,
                                  i_date_of_loan                in date,
                                  i_date_of_return              in date,
                                  i_comments                    in varchar2) return number is
  begin
    i_loan_out_specimens_id := RALLEREX_BOTANIKK_LOAN.loan_out_specimens_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.loan_out_specimens
      (loan_out_specimens_id, label_id, loan_out_heading_id, taxon_name_loan_time,
       part_of_herbarium_loan_time, date_of_loan, date_of_return, comments)
    values
      (i_loan_out_specimens_id, i_label_id, i_loan_out_heading_id, i_taxon_name_loan_time,
       i_part_of_herbarium_loan_time, i_date_of_loan, i_date_of_return, i_comments);
    count_on_species(i_loan_out_heading_id, i_taxon_name_loan_time, 1,
                     case when i_date_of_return is null then 1 else 0 end);
    return i_loan_out_specimens_id;
  end ins_loan_out_specimens;

  procedure upd_loan_out_specimens(i_loan_out_specimens_id       in number,
                                   i_label_id                    in varchar2,
                                   i_loan_out_heading_id         in number,
                                   i_taxon_name_loan_time        in varchar2,
                                   i_part_of_herbarium_loan_time in varchar2,
                                   i_date_of_loan                in date,
                                   i_date_of_return              in date,
                                   i_comments                    in varchar2) is
    l_old     RALLEREX_BOTANIKK_LOAN.loan_out_specimens%rowtype;
    l_old_out number;
    l_new_out number := case when i_date_of_return is null then 1 else 0 end;
  begin
    select * into l_old
      from RALLEREX_BOTANIKK_LOAN.loan_out_specimens
     where loan_out_specimens_id = i_loan_out_specimens_id;
    l_old_out := case when l_old.date_of_return is null then 1 else 0 end;

    update RALLEREX_BOTANIKK_LOAN.loan_out_specimens
       set label_id = i_label_id,
           loan_out_heading_id = i_loan_out_heading_id,
           taxon_name_loan_time = i_taxon_name_loan_time,
           part_of_herbarium_loan_time = i_part_of_herbarium_loan_time,
           date_of_loan = i_date_of_loan,
           date_of_return = i_date_of_return,
           comments = i_comments
     where loan_out_specimens_id = i_loan_out_specimens_id;

    if l_old.loan_out_heading_id = i_loan_out_heading_id
       and (l_old.taxon_name_loan_time = i_taxon_name_loan_time
            or (l_old.taxon_name_loan_time is null and i_taxon_name_loan_time is null)) then
      count_on_species(i_loan_out_heading_id, i_taxon_name_loan_time, 0, l_new_out - l_old_out);
    else
      count_on_species(l_old.loan_out_heading_id, l_old.taxon_name_loan_time, -1, -l_old_out);
      count_on_species(i_loan_out_heading_id, i_taxon_name_loan_time, 1, l_new_out);
    end if;
  end upd_loan_out_specimens;

  procedure del_loan_out_specimens(i_loan_out_specimens_id in number) is
  begin
    for sm in (select * from RALLEREX_BOTANIKK_LOAN.loan_out_specimens
                where loan_out_specimens_id = i_loan_out_specimens_id) loop
      count_on_species(sm.loan_out_heading_id, sm.taxon_name_loan_time, -1,
                       case when sm.date_of_return is null then -1 else 0 end);
    end loop;
    delete from RALLEREX_BOTANIKK_LOAN.loan_out_specimens
     where loan_out_specimens_id = i_loan_out_specimens_id;
  end del_loan_out_specimens;
end pkg_g_loan_out_specimens;
/

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_species is
  function ins_loan_out_species(i_loan_out_species_id         in out number,
                                i_loan_out_heading_id         in number,
                                i_number_of_objects_initially in number,
                                i_taxon_name_loan_time        in varchar2,
                                i_comments_for_loan_form      in varchar2,
                                i_part_of_herbarium           in varchar2,
                                i_number_of_objects_still_out in number) return number;
  procedure upd_loan_out_species(i_loan_out_species_id         in number,
                                 i_loan_out_heading_id         in number,
                                 i_number_of_objects_initially in number,
                                 i_taxon_name_loan_time        in varchar2,
                                 i_comments_for_loan_form      in varchar2,
                                 i_part_of_herbarium           in varchar2,
                                 i_number_of_objects_still_out in number);
  procedure del_loan_out_species(i_loan_out_species_id in number);
end pkg_g_loan_out_species;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_species is
  function ins_loan_out_species(i_loan_out_species_id         in out number,
                                i_loan_out_heading_id         in number,
                                i_number_of_objects_initially in number,
                                i_taxon_name_loan_time        in varchar2,
                                i_comments_for_loan_form      in varchar2,
                                i_part_of_herbarium           in varchar2,
                                i_number_of_objects_still_out in number) return number is
  begin
    i_loan_out_species_id := RALLEREX_BOTANIKK_LOAN.loan_out_species_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.loan_out_species
      (loan_out_species_id, loan_out_heading_id, number_of_objects_initially,
       taxon_name_loan_time, comments_for_loan_form, part_of_herbarium,
       number_of_objects_still_out)
    values
      (i_loan_out_species_id, i_loan_out_heading_id, i_number_of_objects_initially,
       i_taxon_name_loan_time, i_comments_for_loan_form, i_part_of_herbarium,
       i_number_of_objects_still_out);
    return i_loan_out_species_id;
  end ins_loan_out_species;

  procedure upd_loan_out_species(i_loan_out_species_id         in number,
                                 i_loan_out_heading_id         in number,
                                 i_number_of_objects_initially in number,
                                 i_taxon_name_loan_time        in varchar2,
                                 i_comments_for_loan_form      in varchar2,
                                 i_part_of_herbarium           in varchar2,
                                 i_number_of_objects_still_out in number) is
  begin
    update RALLEREX_BOTANIKK_LOAN.loan_out_species
       set loan_out_heading_id = i_loan_out_heading_id,
           number_of_objects_initially = i_number_of_objects_initially,
           taxon_name_loan_time = i_taxon_name_loan_time,
           comments_for_loan_form = i_comments_for_loan_form,
           part_of_herbarium = i_part_of_herbarium,
           number_of_objects_still_out = i_number_of_objects_still_out
     where loan_out_species_id = i_loan_out_species_id;
  end upd_loan_out_species;

  procedure del_loan_out_species(i_loan_out_species_id in number) is
  begin
    delete from RALLEREX_BOTANIKK_LOAN.loan_out_species
     where loan_out_species_id = i_loan_out_species_id;
  end del_loan_out_species;
end pkg_g_loan_out_species;
/

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_g_loan_in_species is
  function ins_loan_in_species(i_loan_in_species_id         in out number,
                               i_loan_in_heading_id         in number,
                               i_number_of_specimens_loaned in number,
                               i_taxon_name_loan_time       in varchar2,
                               i_comments                   in varchar2,
                               i_no_of_specimens_remaining  in number) return number;
  procedure upd_loan_in_species(i_loan_in_species_id         in number,
                                i_loan_in_heading_id         in number,
                                i_number_of_specimens_loaned in number,
                                i_taxon_name_loan_time       in varchar2,
                                i_comments                   in varchar2,
                                i_no_of_specimens_remaining  in number);
  procedure del_loan_in_species(i_loan_in_species_id in number);
end pkg_g_loan_in_species;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_g_loan_in_species is
  function ins_loan_in_species(i_loan_in_species_id         in out number,
                               i_loan_in_heading_id         in number,
                               i_number_of_specimens_loaned in number,
                               i_taxon_name_loan_time       in varchar2,
                               i_comments                   in varchar2,
                               i_no_of_specimens_remaining  in number) return number is
  begin
    i_loan_in_species_id := RALLEREX_BOTANIKK_LOAN.loan_in_species_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.loan_in_species
      (loan_in_species_id, loan_in_heading_id, number_of_specimens_loaned, taxon_name_loan_time,
       comments, no_of_specimens_remaining)
    values
      (i_loan_in_species_id, i_loan_in_heading_id, i_number_of_specimens_loaned,
       i_taxon_name_loan_time, i_comments, i_no_of_specimens_remaining);
    return i_loan_in_species_id;
  end ins_loan_in_species;

  procedure upd_loan_in_species(i_loan_in_species_id         in number,
                                i_loan_in_heading_id         in number,
                                i_number_of_specimens_loaned in number,
                                i_taxon_name_loan_time       in varchar2,
                                i_comments                   in varchar2,
                                i_no_of_specimens_remaining  in number) is
  begin
    update RALLEREX_BOTANIKK_LOAN.loan_in_species
       set loan_in_heading_id = i_loan_in_heading_id,
           number_of_specimens_loaned = i_number_of_specimens_loaned,
           taxon_name_loan_time = i_taxon_name_loan_time,
           comments = i_comments,
           no_of_specimens_remaining = i_no_of_specimens_remaining
     where loan_in_species_id = i_loan_in_species_id;
  end upd_loan_in_species;

  procedure del_loan_in_species(i_loan_in_species_id in number) is
  begin
    delete from RALLEREX_BOTANIKK_LOAN.loan_in_species
     where loan_in_species_id = i_loan_in_species_id;
  end del_loan_in_species;
end pkg_g_loan_in_species;
/

create or replace package RALLEREX_BOTANIKK_LOAN.pkg_g_exc_and_gift_species is
  function ins_exchange_and_gift_species(i_exchange_and_gift_species_id in out number,
                                         i_exc_and_gift_id              in number,
                                         i_number_of_specimens_loaned   in number,
                                         i_taxon_name_loan_time         in varchar2,
                                         i_comments                     in varchar2,
                                         i_no_of_specimens_remaining    in number) return number;
  procedure upd_exchange_and_gift_species(i_exchange_and_gift_species_id in number,
                                          i_exc_and_gift_id              in number,
                                          i_number_of_specimens_loaned   in number,
                                          i_taxon_name_loan_time         in varchar2,
                                          i_comments                     in varchar2,
                                          i_no_of_specimens_remaining    in number);
  procedure del_exchange_and_gift_species(i_exchange_and_gift_species_id in number);
end pkg_g_exc_and_gift_species;
/

create or replace package body RALLEREX_BOTANIKK_LOAN.pkg_g_exc_and_gift_species is
  function ins_exchange_and_gift_species(i_exchange_and_gift_species_id in out number,
                                         i_exc_and_gift_id              in number,
                                         i_number_of_specimens_loaned   in number,
                                         i_taxon_name_loan_time         in varchar2,
                                         i_comments                     in varchar2,
                                         i_no_of_specimens_remaining    in number) return number is
  begin
    i_exchange_and_gift_species_id := RALLEREX_BOTANIKK_LOAN.exchange_and_gift_species_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.exchange_and_gift_species
      (exchange_and_gift_species_id, exchange_and_gift_id, number_of_specimens_loaned,
       taxon_name_loan_time, comments, no_of_specimens_remaining)
    values
      (i_exchange_and_gift_species_id, i_exc_and_gift_id, i_number_of_specimens_loaned,
       i_taxon_name_loan_time, i_comments, i_no_of_specimens_remaining);
    return i_exchange_and_gift_species_id;
  end ins_exchange_and_gift_species;

  procedure upd_exchange_and_gift_species(i_exchange_and_gift_species_id in number,
                                          i_exc_and_gift_id              in number,
                                          i_number_of_specimens_loaned   in number,
                                          i_taxon_name_loan_time         in varchar2,
                                          i_comments                     in varchar2,
                                          i_no_of_specimens_remaining    in number) is
  begin
    update RALLEREX_BOTANIKK_LOAN.exchange_and_gift_species
       set exchange_and_gift_id = i_exc_and_gift_id,
           number_of_specimens_loaned = i_number_of_specimens_loaned,
           taxon_name_loan_time = i_taxon_name_loan_time,
           comments = i_comments,
           no_of_specimens_remaining = i_no_of_specimens_remaining
     where exchange_and_gift_species_id = i_exchange_and_gift_species_id;
  end upd_exchange_and_gift_species;

  procedure del_exchange_and_gift_species(i_exchange_and_gift_species_id in number) is
  begin
    delete from RALLEREX_BOTANIKK_LOAN.exchange_and_gift_species
     where exchange_and_gift_species_id = i_exchange_and_gift_species_id;
  end del_exchange_and_gift_species;
end pkg_g_exc_and_gift_species;
/

grant execute on RALLEREX_BOTANIKK_LOAN.pkg_loan_out_heading to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_loan_in_heading to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_exchange_and_gift to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_specimens to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_g_loan_out_species to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_g_loan_in_species to botanikk_loan_user;
grant execute on RALLEREX_BOTANIKK_LOAN.pkg_g_exc_and_gift_species to botanikk_loan_user;
