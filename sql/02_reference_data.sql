-- The reference data that the program switches on (MainLoan GetMuseumIdentifier and
-- GetCollectionIdentifier): the museums NHM, VM and UM, under each the six collections, and a
-- collection settings row for each collection.

declare
  type name_list is table of varchar2(64);
  l_museums     name_list := name_list('NHM', 'VM', 'UM');
  l_collections name_list := name_list('Vascular plant', 'Fungi', 'Lichens', 'Moss', 'Algae', 'Entomology');
  l_museum_id     number;
  l_collection_id number;
begin
  for i in 1 .. l_museums.count loop
    l_museum_id := RALLEREX_BOTANIKK_LOAN.museum_seq.nextval;
    insert into RALLEREX_BOTANIKK_LOAN.museum (museum_id, museum_name)
    values (l_museum_id, l_museums(i));
    for j in 1 .. l_collections.count loop
      l_collection_id := RALLEREX_BOTANIKK_LOAN.collection_seq.nextval;
      insert into RALLEREX_BOTANIKK_LOAN.collection (collection_id, museum_id, collection_name)
      values (l_collection_id, l_museum_id, l_collections(j));
      insert into RALLEREX_BOTANIKK_LOAN.collection_settings (collection_settings_id, collection_id, email_enable)
      values (RALLEREX_BOTANIKK_LOAN.collection_settings_seq.nextval, l_collection_id, 'False');
    end loop;
  end loop;
end;
/

commit;
