-- The herbarium loans schema: the tables and sequences of RALLEREX_BOTANIKK_LOAN, and the
-- role that every user of the program is given. Run by a DBA, after the users RALLEREX_BOTANIKK_LOAN
-- and MUSIT_BOTANIKK_LOAN exist (see README.md).

-- The grammar of the syntax check lacks CREATE ROLE, so it runs as dynamic SQL.
begin
  execute immediate 'create role botanikk_loan_user';
end;
/

create sequence RALLEREX_BOTANIKK_LOAN.museum_seq;
create sequence RALLEREX_BOTANIKK_LOAN.collection_seq;
create sequence RALLEREX_BOTANIKK_LOAN.herbarium_seq;
create sequence RALLEREX_BOTANIKK_LOAN.loan_out_heading_seq;
create sequence RALLEREX_BOTANIKK_LOAN.loan_out_specimens_seq;
create sequence RALLEREX_BOTANIKK_LOAN.loan_out_species_seq;
create sequence RALLEREX_BOTANIKK_LOAN.loan_in_heading_seq;
create sequence RALLEREX_BOTANIKK_LOAN.loan_in_species_seq;
create sequence RALLEREX_BOTANIKK_LOAN.exchange_and_gift_seq;
create sequence RALLEREX_BOTANIKK_LOAN.exchange_and_gift_species_seq;
create sequence RALLEREX_BOTANIKK_LOAN.user_settings_seq;
create sequence RALLEREX_BOTANIKK_LOAN.collection_settings_seq;

create table RALLEREX_BOTANIKK_LOAN.museum (
  museum_id   number primary key,
  museum_name varchar2(64) not null unique
);

create table RALLEREX_BOTANIKK_LOAN.collection (
  collection_id   number primary key,
  museum_id       number not null references RALLEREX_BOTANIKK_LOAN.museum (museum_id),
  collection_name varchar2(64) not null
);

-- The museum and collection that each user last chose: "the current collection".
create table RALLEREX_BOTANIKK_LOAN.user_login (
  user_name     varchar2(128) primary key,
  museum_id     number references RALLEREX_BOTANIKK_LOAN.museum (museum_id),
  collection_id number references RALLEREX_BOTANIKK_LOAN.collection (collection_id)
);

create table RALLEREX_BOTANIKK_LOAN.herbarium (
  herbarium_id        number primary key,
  herb                varchar2(25),
  curator_last_name   varchar2(64),
  curator_first_name  varchar2(64),
  name_of_institution varchar2(512),
  address             varchar2(512),
  email               varchar2(512),
  phone               varchar2(25),
  fax                 varchar2(25)
);

create table RALLEREX_BOTANIKK_LOAN.loan_out_heading (
  loan_out_heading_id          number primary key,
  museum_id                    number references RALLEREX_BOTANIKK_LOAN.museum (museum_id),
  collection_id                number references RALLEREX_BOTANIKK_LOAN.collection (collection_id),
  loan_out_head                varchar2(64),
  herbarium_id                 number references RALLEREX_BOTANIKK_LOAN.herbarium (herbarium_id),
  receiving_curator_last_name  varchar2(64),
  receiving_curator_first_name varchar2(64),
  attention                    varchar2(64),
  date_of_loan                 date,
  date_of_complete_return      date,
  comment_loan_form            varchar2(512),
  comment_herbarium_staff      varchar2(512),
  reminder_date                date
);

create table RALLEREX_BOTANIKK_LOAN.loan_out_specimens (
  loan_out_specimens_id       number primary key,
  label_id                    varchar2(1000),
  loan_out_heading_id         number not null references RALLEREX_BOTANIKK_LOAN.loan_out_heading (loan_out_heading_id),
  taxon_name_loan_time        varchar2(512),
  part_of_herbarium_loan_time varchar2(56),
  date_of_loan                date,
  date_of_return              date,
  comments                    varchar2(512)
);

create table RALLEREX_BOTANIKK_LOAN.loan_out_species (
  loan_out_species_id         number primary key,
  loan_out_heading_id         number not null references RALLEREX_BOTANIKK_LOAN.loan_out_heading (loan_out_heading_id),
  number_of_objects_initially number,
  taxon_name_loan_time        varchar2(512),
  comments_for_loan_form      varchar2(512),
  part_of_herbarium           varchar2(10),
  number_of_objects_still_out number
);

create table RALLEREX_BOTANIKK_LOAN.loan_in_heading (
  loan_in_heading_id         number primary key,
  museum_id                  number references RALLEREX_BOTANIKK_LOAN.museum (museum_id),
  collection_id              number references RALLEREX_BOTANIKK_LOAN.collection (collection_id),
  loan_in_head               varchar2(64),
  herbarium_id               number references RALLEREX_BOTANIKK_LOAN.herbarium (herbarium_id),
  loan_number_other_museum   varchar2(25),
  attention                  varchar2(64),
  date_of_loan               date,
  date_of_complete_return    date,
  comment_loan_form          varchar2(512),
  comment_herbarium_staff    varchar2(512),
  sending_curator_last_name  varchar2(64),
  sending_curator_first_name varchar2(64),
  reminder_date              date
);

create table RALLEREX_BOTANIKK_LOAN.loan_in_species (
  loan_in_species_id         number primary key,
  loan_in_heading_id         number not null references RALLEREX_BOTANIKK_LOAN.loan_in_heading (loan_in_heading_id),
  number_of_specimens_loaned number,
  taxon_name_loan_time       varchar2(512),
  comments                   varchar2(512),
  no_of_specimens_remaining  number
);

create table RALLEREX_BOTANIKK_LOAN.exchange_and_gift (
  exchange_and_gift_id    number primary key,
  museum_id               number references RALLEREX_BOTANIKK_LOAN.museum (museum_id),
  collection_id           number references RALLEREX_BOTANIKK_LOAN.collection (collection_id),
  herbarium_id            number references RALLEREX_BOTANIKK_LOAN.herbarium (herbarium_id),
  date_of_execution       date,
  number_of_specimens     number,
  type_of_exchange        varchar2(5),
  in_and_out              varchar2(3),
  line_text               varchar2(512),
  text_of_exch_paper      varchar2(512),
  comment_herbarium_staff varchar2(512),
  curator_last_name       varchar2(64),
  curator_first_name      varchar2(64)
);

create table RALLEREX_BOTANIKK_LOAN.exchange_and_gift_species (
  exchange_and_gift_species_id number primary key,
  exchange_and_gift_id         number not null references RALLEREX_BOTANIKK_LOAN.exchange_and_gift (exchange_and_gift_id),
  number_of_specimens_loaned   number,
  taxon_name_loan_time         varchar2(512),
  comments                     varchar2(512),
  no_of_specimens_remaining    number
);

-- One row a user: the sender's details of the loan forms.
create table RALLEREX_BOTANIKK_LOAN.user_settings (
  user_settings_id    number primary key,
  user_name           varchar2(128) unique,
  address             varchar2(1024),
  responsible_curator varchar2(64),
  no_of_packages      number,
  return_in           varchar2(64),
  footer_1            varchar2(200),
  footer_2            varchar2(200),
  footer_3            varchar2(200),
  footer_4            varchar2(200)
);

-- One row a collection: the numbering of new loans, the reminder offset and the reminder mailing.
-- EMAIL_ENABLE holds the text 'True' or 'False'.
create table RALLEREX_BOTANIKK_LOAN.collection_settings (
  collection_settings_id       number primary key,
  collection_id                number not null unique references RALLEREX_BOTANIKK_LOAN.collection (collection_id),
  seq_prefix_incoming          varchar2(64),
  seq_number_incoming          number,
  seq_prefix_outgoing          varchar2(64),
  seq_number_outgoing          number,
  default_reminder_offset_days number,
  email                        varchar2(512),
  email_enable                 varchar2(5),
  email_frequency_in_days      number,
  email_last_sent_date         date
);
