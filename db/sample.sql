-- One small sample property (property 1) with two outlets. Printers are set up for the machine named by
-- the psql variable machinename (stubs/start-db.sh passes this machine's host name).
insert into pos_config (sys_date, tso, vieworders_popup, round_dbl, round_by, moddel_ord, loyality_active, merchant_name,
  upi_id, furl, d_port)
values (current_date, false, true, 1, 'N', false, false, '', '', '', '');
insert into pos_comp values ('Sample Restaurant', 1);

insert into pos_pos_mst (id, posid, pos_code, pos_desc, pos_typ, property_id, header, footer, bill_format, bill_before,
  bill_after, order_format, order_before, order_after)
values ('1', '1', 'RST', 'Restaurant', '0', 1, 'MG Road, Bengaluru', 'Thank you, visit again', 25, 0, 0, 1, 0, 0),
       ('2', '2', 'BAR', 'Bar', '0', 1, 'Rooftop Bar', 'Cheers', 26, 0, 0, 2, 0, 0);
insert into pos_device_setup values ('PHONE1', '1'), ('PHONE1', '2'), ('PHONE2', '');

insert into pos_floor_mst values (1, 'Main Hall', '1'), (2, 'Terrace', '1'), (3, 'Bar Floor', '2');
insert into pos_table_mst (property_id, posid, table_no, sts, stw, floor, ttop, table_group)
values (1, '1', 'T1', '', '', 1, 1, null), (1, '1', 'T2', '', '', 1, 2, null), (1, '1', 'T3', '', '', 2, 3, null),
       (1, '2', 'B1', '', '', 3, 1, 1), (1, '2', 'B2', '', '', 3, 2, 1);
insert into pos_online_mst values (1, 'Bar Group', 'TG'), (2, 'Staff Meal', 'CM'), (3, 'Owner Guest', 'CM');

insert into pos_group_mst values (1, 'Food', 'White', 'Black', 1), (2, 'Beverages', 'Blue', 'White', 2);
insert into pos_cat_mst values (1, 'Starters', 1, 'White', 'Black', 1), (2, 'Main Course', 1, 'White', 'Black', 2),
  (3, 'Drinks', 2, 'Blue', 'White', 3), (4, 'Desserts', 1, 'Pink', 'Black', null);
insert into pos_kit_mst values (1, 'Main Kitchen'), (2, 'Bar Counter');
insert into pos_uom_mst values (1, 'Plate'), (2, 'Glass');
insert into pos_item_mst (id, item_code, item_desc, catid, kitid, item_uom, item_open, is_decimal, veg_nonveg, backcolor,
  forecolor, status, position, hsn_code)
values (1, 101, 'Paneer Tikka', 1, 1, 1, false, false, 'V', 'White', 'Black', 1, 1, '996331'),
       (2, 102, 'Veg Soup', 1, 1, 1, false, false, 'V', 'White', 'Black', 1, 2, '996331'),
       (3, 103, 'Butter Naan', 2, 1, 1, false, false, 'V', 'White', 'Black', 1, 3, '996331'),
       (4, 104, 'Dal Makhani', 2, 1, 1, false, false, 'V', 'White', 'Black', 1, 4, '996331'),
       (5, 105, 'Pizza', 2, 1, 1, false, false, 'V', 'White', 'Black', 1, 5, '996331'),
       (6, 106, 'Open Food', 2, 1, 1, true, false, 'V', 'White', 'Black', 1, 6, '996331'),
       (7, 107, 'Fresh Lime', 3, 2, 2, false, false, 'V', 'Blue', 'White', 1, 1, '996332'),
       (8, 108, 'Cola', 3, 2, 2, false, false, 'V', 'Blue', 'White', 1, 2, '996332'),
       (9, 109, 'Beer', 3, 2, 2, false, false, 'N', 'Blue', 'White', 1, 3, '996332'),
       (10, 110, 'Coffee', 3, 2, 2, false, false, 'V', 'Blue', 'White', 1, 4, '996332'),
       (11, 111, 'Ice Cream', 4, 1, 1, false, false, 'V', 'Pink', 'Black', 1, null, '996331'),
       (12, 112, 'Gulab Jamun', 4, 1, 1, false, false, 'V', 'Pink', 'Black', 1, null, '996331');
insert into pos_item_rate (id, property_id, posid, status, item_rate, taxid)
select m.id, 1, o.id, 1, r.rate, case when m.catid = 3 then 2 else 1 end
from pos_item_mst m
join (values (1, 250), (2, 120), (3, 40), (4, 220), (5, 300), (6, 0), (7, 80), (8, 60), (9, 200), (10, 90), (11, 110),
  (12, 70)) r(id, rate) on r.id = m.id
cross join pos_pos_mst o;

insert into pos_variant values (1, 1, 'Large', false, true), (1, 2, 'Small', false, false), (2, 3, 'Extra Cheese', true, null);
insert into pos_variant_rate select v.variant_code, 1, o.id, r.rate from pos_variant v
  join (values (1, 50), (2, 0), (3, 30)) r(code, rate) on r.code = v.variant_code cross join pos_pos_mst o;
insert into pos_variant_group values (1, 'Size', 5, 1, 1), (2, 'Topping', 5, 2, 0), (3, 'Unassigned', null, 1, 0);

-- Structure 1: CGST and SGST on the value. Structure 2: service charge on the discounted value, and CGST/SGST
-- on the service charge (tax on tax, calculated on B and S).
insert into pos_taxcode values (1, 'CG', 'CGST', 'T', 'A', 1, false), (2, 'SG', 'SGST', 'T', 'A', 2, false),
  (3, 'SC', 'Service Charge', 'S', 'A', 3, false);
insert into pos_taxstru values (1, 'GST 5%'), (2, 'Service Charge + GST');
insert into pos_taxstrutrn (taxstruid, taxsrno, taxcodeid, calctype, factor, taxon, taxno, calculatedon, taxondisc, base)
values (1, 1, 1, 'P', 2.5, 'Val', 0, '', 'N', 100), (1, 2, 2, 'P', 2.5, 'Val', 0, '', 'N', 100),
       (2, 1, 3, 'P', 10, 'Disc', 0, '', 'Y', 100), (2, 2, 1, 'P', 2.5, 'Tax', 1, 'B', 'N', 100),
       (2, 3, 2, 'P', 2.5, 'Tax', 1, 'S', 'N', 50);

-- Password of both users: 1234 (LoginApiController.Enc_Pass).
insert into pos_user_typ values (1, true), (2, false);
insert into pos_emp_mst values ('S1', 'Ravi', 1, '4/XPJCO2TU4=', 1, 'A'), ('S2', 'Meena', 1, '4/XPJCO2TU4=', 2, 'A');
insert into pos_user_right values ('S2', 'S', 'AP', true), ('S2', 'S', 'BG', false);

insert into pos_geography values (1, 'S', '29', 'Karnataka');
insert into fo_company_master values ('C1', 'Acme Pvt Ltd');
insert into pos_guest values (1, 'Asha Rao', '12 MG Road', 'Bengaluru', '29ABCDE1234F1Z5', '9800000001', '1', 'C1');

insert into pos_settlement_mst values (1, 'C', 'Cash'), (2, 'P', 'Prepaid Card');
insert into pos_card_type_mst values ('GEN', 100);
insert into pos_card_master values ('CARD100', 1000);
insert into pos_card_master_data values ('CARD100', '1', 1000, 'GEN');

insert into pos_disc_mst values (1, 'A', 'A', current_date - 1, current_date + 30, '2000-01-01 17:00', '2000-01-01 19:00');
insert into pos_disc_item values (1, 8, 10, 2, 1, 8, 54);
insert into pos_disc_pos values (1, 'P', '1');

insert into pos_printer (printer, flag, machinename, posid, pos_code, kit_code, id, tbl)
values ('KOT-MAIN', 'K', :'machinename', '1', '1', '1', '', ''),
       ('KOT-BAR', 'K', :'machinename', '1', '1', '2', '', ''),
       ('ORDER-SLIP', 'O', :'machinename', '1', '1', '', '', ''),
       ('BILL', 'B', :'machinename', '1', '1', '', '', ''),
       ('TG-BAR', 'T', :'machinename', '2', '2', '2', '', 'Bar Group'),
       ('TBL-T1', 'T', :'machinename', '1', '1', '1', '', 'T1');
