-- MUSIT_BOTANIKK_LOAN: the collection settings and the reminder mailing. Its objects read
-- and write the tables of RALLEREX_BOTANIKK_LOAN through the direct grants below. The mailing uses
-- UTL_MAIL: see README.md for what the DBA sets up before this script.

grant select on RALLEREX_BOTANIKK_LOAN.user_login to MUSIT_BOTANIKK_LOAN with grant option;
grant select, update on RALLEREX_BOTANIKK_LOAN.collection_settings to MUSIT_BOTANIKK_LOAN with grant option;
grant select on RALLEREX_BOTANIKK_LOAN.collection to MUSIT_BOTANIKK_LOAN;
grant select on RALLEREX_BOTANIKK_LOAN.herbarium to MUSIT_BOTANIKK_LOAN;
grant select on RALLEREX_BOTANIKK_LOAN.loan_out_heading to MUSIT_BOTANIKK_LOAN;
grant select on RALLEREX_BOTANIKK_LOAN.loan_in_heading to MUSIT_BOTANIKK_LOAN;

-- The settings row of the current collection.
create or replace view MUSIT_BOTANIKK_LOAN.V_COLLECTION_SETTINGS as
select cs.collection_settings_id, cs.seq_prefix_incoming, cs.seq_number_incoming,
       cs.seq_prefix_outgoing, cs.seq_number_outgoing, cs.default_reminder_offset_days,
       cs.email, cs.email_enable, cs.email_frequency_in_days, cs.email_last_sent_date
  from RALLEREX_BOTANIKK_LOAN.collection_settings cs
 where cs.collection_id = (select ul.collection_id
                             from RALLEREX_BOTANIKK_LOAN.user_login ul
                            where ul.user_name = user);

create or replace package MUSIT_BOTANIKK_LOAN.pkg_g_collection_settings is
  procedure upd_collection_settings(i_collection_settings_id       in number,
                                    i_seq_prefix_incoming          in varchar2,
                                    i_seq_number_incoming          in number,
                                    i_seq_prefix_outgoing          in varchar2,
                                    i_seq_number_outgoing          in number,
                                    i_default_reminder_offset_days in number,
                                    i_email                        in varchar2,
                                    i_email_enable                 in varchar2,
                                    i_email_frequency_in_days      in number,
                                    i_email_last_sent_date         in date);
end pkg_g_collection_settings;
/

create or replace package body MUSIT_BOTANIKK_LOAN.pkg_g_collection_settings is
  procedure upd_collection_settings(i_collection_settings_id       in number,
                                    i_seq_prefix_incoming          in varchar2,
                                    i_seq_number_incoming          in number,
                                    i_seq_prefix_outgoing          in varchar2,
                                    i_seq_number_outgoing          in number,
                                    i_default_reminder_offset_days in number,
                                    i_email                        in varchar2,
                                    i_email_enable                 in varchar2,
                                    i_email_frequency_in_days      in number,
                                    i_email_last_sent_date         in date) is
  begin
    update RALLEREX_BOTANIKK_LOAN.collection_settings
       set seq_prefix_incoming = i_seq_prefix_incoming,
           seq_number_incoming = i_seq_number_incoming,
           seq_prefix_outgoing = i_seq_prefix_outgoing,
           seq_number_outgoing = i_seq_number_outgoing,
           default_reminder_offset_days = i_default_reminder_offset_days,
           email = i_email,
           email_enable = i_email_enable,
           email_frequency_in_days = i_email_frequency_in_days,
           email_last_sent_date = i_email_last_sent_date
     where collection_settings_id = i_collection_settings_id;
  end upd_collection_settings;
end pkg_g_collection_settings;
/

create or replace package MUSIT_BOTANIKK_LOAN.pkg_public_collection_settings is
  -- "Send email now": mails the current collection's reminder list to its EMAIL.
  procedure send_reminder_curr_collection;
  -- Run by the scheduler job: mails every collection whose e-mail is enabled and due.
  procedure send_due_reminders;
end pkg_public_collection_settings;
/

create or replace package body MUSIT_BOTANIKK_LOAN.pkg_public_collection_settings is
  -- Mails the collection's EMAIL the loans out and in whose reminder date has come and that are not
  -- completely returned, and sets EMAIL_LAST_SENT_DATE. Raises an error when there is no EMAIL.
  procedure send_reminder(i_collection_id in number) is
    l_email      RALLEREX_BOTANIKK_LOAN.collection_settings.email%type;
    l_collection RALLEREX_BOTANIKK_LOAN.collection.collection_name%type;
    l_message    varchar2(32767);
  begin
    select cs.email, co.collection_name
      into l_email, l_collection
      from RALLEREX_BOTANIKK_LOAN.collection_settings cs
      join RALLEREX_BOTANIKK_LOAN.collection co on co.collection_id = cs.collection_id
     where cs.collection_id = i_collection_id;
    if l_email is null then
      raise_application_error(-20001, 'The collection ' || l_collection || ' has no e-mail address.');
    end if;

    for due in (select 'Loan out' loan_type, lo.loan_out_head loan_number, hb.herb,
                       lo.date_of_loan, lo.reminder_date
                  from RALLEREX_BOTANIKK_LOAN.loan_out_heading lo
                  left join RALLEREX_BOTANIKK_LOAN.herbarium hb on hb.herbarium_id = lo.herbarium_id
                 where lo.collection_id = i_collection_id
                   and lo.reminder_date <= sysdate
                   and lo.date_of_complete_return is null
                union all
                select 'Loan in', li.loan_in_head, hb.herb, li.date_of_loan, li.reminder_date
                  from RALLEREX_BOTANIKK_LOAN.loan_in_heading li
                  left join RALLEREX_BOTANIKK_LOAN.herbarium hb on hb.herbarium_id = li.herbarium_id
                 where li.collection_id = i_collection_id
                   and li.reminder_date <= sysdate
                   and li.date_of_complete_return is null
                 order by 5) loop
      l_message := l_message || due.loan_type || chr(9) || due.loan_number || chr(9) || due.herb
                || chr(9) || to_char(due.date_of_loan, 'YYYY-MM-DD')
                || chr(9) || to_char(due.reminder_date, 'YYYY-MM-DD') || chr(10);
    end loop;
    if l_message is null then
      l_message := 'No loans of the collection ' || l_collection || ' are due for a reminder.';
    else
      l_message := 'Loans of the collection ' || l_collection || ' due for a reminder'
                || ' (type, number, institution, date of loan, reminder date):' || chr(10) || chr(10)
                || l_message;
    end if;

    utl_mail.send(sender     => l_email,
                  recipients => l_email,
                  subject    => 'Loan reminders: ' || l_collection,
                  message    => l_message);

    update RALLEREX_BOTANIKK_LOAN.collection_settings
       set email_last_sent_date = sysdate
     where collection_id = i_collection_id;
  end send_reminder;

  procedure send_reminder_curr_collection is
    l_collection_id number;
  begin
    select ul.collection_id
      into l_collection_id
      from RALLEREX_BOTANIKK_LOAN.user_login ul
     where ul.user_name = user;
    send_reminder(l_collection_id);
  end send_reminder_curr_collection;

  procedure send_due_reminders is
  begin
    for cs in (select collection_id
                 from RALLEREX_BOTANIKK_LOAN.collection_settings
                where email_enable = 'True'
                  and email is not null
                  and email_frequency_in_days is not null
                  and (email_last_sent_date is null
                       or email_last_sent_date + email_frequency_in_days <= sysdate)) loop
      send_reminder(cs.collection_id);
    end loop;
  end send_due_reminders;
end pkg_public_collection_settings;
/

-- Once a day, the collections whose e-mail is enabled and whose frequency in days has passed since
-- the last mail get their reminder list. The job's own block commits its work.
begin
  dbms_scheduler.create_job(
    job_name        => 'MUSIT_BOTANIKK_LOAN.COLLECTION_REMINDER_JOB',
    job_type        => 'PLSQL_BLOCK',
    job_action      => 'begin MUSIT_BOTANIKK_LOAN.pkg_public_collection_settings.send_due_reminders; commit; end;',
    repeat_interval => 'FREQ=DAILY',
    enabled         => true);
end;
/

grant select on MUSIT_BOTANIKK_LOAN.V_COLLECTION_SETTINGS to botanikk_loan_user;
grant execute on MUSIT_BOTANIKK_LOAN.pkg_g_collection_settings to botanikk_loan_user;
grant execute on MUSIT_BOTANIKK_LOAN.pkg_public_collection_settings to botanikk_loan_user;
