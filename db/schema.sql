-- The point-of-sale database for PostgreSQL (reached by both programs through the SQL Server stand-in).
-- Outlet ids (posid and the columns compared with them) are text; dt columns are dates, time columns
-- timestamps, amounts numeric, flags read with Convert.ToBoolean boolean.

create table pos_pos_mst (id text primary key, posid text, pos_code text, pos_desc text, pos_typ text, property_id int,
  header text, footer text, bill_format int not null default 25, bill_before int not null default 0,
  bill_after int not null default 0, order_format int not null default 1, order_before int not null default 0,
  order_after int not null default 0);
create table pos_device_setup (deviceid text, posid text);
create table pos_config (sys_date date not null, tso boolean, vieworders_popup boolean, round_dbl numeric not null default 0,
  round_by text, moddel_ord boolean, loyality_active boolean, merchant_name text, upi_id text, furl text, d_port text);
create table pos_comp (comp_name text, property_id int);
create table fo_company_master (id text, name text);
create table pos_online_mst (id int, description text, flag text);

create table pos_order_trn (property_id int, posid text, pos_code text, dt date not null, order_no text, tbl text,
  room text, sts text, pax int not null default 0, stw text, bill_no text, uid text, comp_guest text, remark text,
  guest text, time timestamp not null);
create table pos_order_trn_his (like pos_order_trn);
create table pos_item_trn (property_id int, posid text, pos_code text, dt date not null, order_no text, s_no int not null,
  itemid int not null, item_code int, item_desc text not null default '', item_qty numeric not null, item_rate numeric not null,
  item_disc numeric not null default 0, item_disctyp text, taxid int not null, item_remark text, comp_type text, sts text,
  item_typ text, main_item int, grpid int);
create table pos_item_trn_his (like pos_item_trn);
create table pos_item_trn_mod (posid text, dt date, order_no text, sn int, s_no int, itemid int not null,
  item_desc text, item_qty numeric not null, item_rate numeric);
create table pos_item_deviation (property_id int, posid text, dt date, order_no text, itemid int, s_no int, item_desc text);
create table pos_variant_trn (posid text, dt date, order_no text, itemid int, s_no int, variant_code int,
  item_rate numeric, qty numeric);
create table pos_combo_detail (posid text, pos_code text, dt date, order_no text, sn int, combo_code int, item_code int,
  combo_qty numeric);

create table pos_group_mst (id int primary key, grp_desc text, backcolor text, forecolor text, ord int);
create table pos_cat_mst (id int primary key, cat_desc text, grpid int, backcolor text, forecolor text, position int);
create table pos_kit_mst (id int primary key, kit_desc text);
create table pos_uom_mst (id int primary key, uom_desc text);
create table pos_item_mst (id int primary key, item_code int, item_desc text, catid int, kitid int, item_uom int,
  item_open boolean not null default false, is_decimal boolean not null default false, veg_nonveg text, backcolor text,
  forecolor text, status int not null default 1, position int, item_disc numeric default 0, hsn_code text);
create table pos_item_rate (id int, property_id int, posid text, status int not null default 1, item_rate numeric not null,
  taxid int);
create table pos_combo_item_mst (combo_code int, item_code int, combo_desc text);
create table pos_variant (grp_code int not null, variant_code int not null, variant_name text, qty boolean, is_defa boolean);
create table pos_variant_rate (variant_code int, property_id int, posid text, variant_rate numeric not null);
create table pos_variant_group (grp_code int not null, grp_name text, item_code int, max_item int not null default 1,
  min_item int not null default 0);

create table pos_floor_mst (id int, floor_desc text, posid text);
create table pos_table_mst (property_id int, posid text, table_no text, sts text, stw text, floor int, ttop int,
  table_group int);

create table pos_taxcode (id int primary key, taxcode text, taxname text, taxtype text, status text, prnord int,
  is_manual boolean not null default false);
create table pos_taxstru (id int primary key, taxstruname text);
create table pos_taxstrutrn (taxstruid int not null, taxsrno int not null, taxcodeid int not null, calctype text,
  factor numeric not null, taxon text, taxno int not null default 0, calculatedon text, taxondisc text,
  base numeric not null default 100);

create table pos_bill_trn (property_id int, posid text, dt date not null, bill_no text, bill_typ text, tbl text, sts text,
  stw text, pax int, uid text, guest text, remark text, reason text, total numeric, tender numeric,
  roundoff numeric not null default 0, time timestamp not null);
create table pos_tax_trn (property_id int, posid text, dt date, bill_no text, taxid int, taxonamt numeric, taxamt numeric);
create table pos_settlement_mst (id int primary key, sett_typ text, sett_desc text);
create table pos_rec_trn (property_id int, posid text, dt date, bill_no text, settid int, cc_no text, amount numeric);

create table pos_card_master (card_no text primary key, balance numeric);
create table pos_card_master_data (card_no text, session text, balance numeric not null, type text);
create table pos_card_trn_data (c_no text, session text, trn_refno text, dt date, amount numeric);
create table pos_card_type_mst (code text, refundable numeric not null default 0);

create table pos_emp_mst (userid text, name text, property_id int, pwd text, usertyp int, status text);
create table pos_user_typ (id int primary key, adminrights boolean not null default false);
create table pos_user_right (userid text, module text, op text, ad boolean);

create table pos_geography (id int, flag text, nationality text, state text);
create table pos_guest (id int primary key, guestname text, address_line1 text, address_line2 text, gstin_no text,
  phone text, state text, company text);
create table pos_loyalty_trn (guestid text, earn_point numeric, redim_point numeric);

create table pos_disc_mst (id int primary key, status text, disc_type text, from_date date, to_date date,
  from_time timestamp not null, to_time timestamp not null);
create table pos_disc_item (id int, itmid int, disc_per numeric not null default 0, billed_qty int not null default 0,
  free_qty int not null default 0, f_item_code int not null default 0, h_rate numeric not null default 0);
create table pos_disc_pos (id int, disc_flag text, disc_act text);

create table pos_print_que (pos_code text, ref_no text, ob text, flag text, dt date not null);
create table pos_printer (printer text, flag text, machinename text, posid text, pos_code text, kit_code text, id text,
  tbl text);

-- Round-off used for bill totals: to a multiple of roundby, up ('U'), down ('D') or to the nearest.
create schema dbo;
create function dbo.getroundoff(val numeric, roundby numeric, strby text) returns numeric language sql immutable as $$
  select case when roundby = 0 then val
              when strby = 'U' then ceil(val / roundby) * roundby
              when strby = 'D' then floor(val / roundby) * roundby
              else round(val / roundby) * roundby end
$$;

-- Tax of one line by its tax structure, with the rules of global.dblTaxFirstStep_Calculation.
create function pos_tax_second(stru int, srno int, amt numeric, disc numeric) returns numeric language plpgsql as $$
declare r record; t numeric := 0;
begin
  for r in select * from pos_taxstrutrn where taxsrno = srno and taxstruid = stru loop
    if r.taxon = 'Val' then t := amt * r.factor / 100; end if;
    if r.taxon = 'Disc' then t := (amt - disc) * r.factor / 100; end if;
    if r.taxon = 'Tax' then t := pos_tax_second(stru, r.taxno, amt, disc); end if;
  end loop;
  return t;
end $$;

create function pos_tax_first(stru int, amt numeric, disc numeric, code int, out tax numeric, out taxable numeric)
language plpgsql as $$
declare r record;
begin
  tax := 0; taxable := 0;
  for r in select * from pos_taxstrutrn where taxcodeid = code and taxstruid = stru loop
    if r.taxon = 'Val' then taxable := amt; tax := amt * r.factor / 100;
    elsif r.taxon = 'Disc' then taxable := amt - disc; tax := taxable * r.factor / 100;
    elsif r.taxon = 'Amount' then tax := case when amt = 0 then r.factor else amt end; taxable := tax;
    elsif r.taxon = 'Tax' then
      tax := pos_tax_second(stru, r.taxno, amt, disc);
      if r.calculatedon = 'B' then taxable := (amt - disc) * r.base / 100 + tax;
      elsif r.calculatedon = 'S' then taxable := (amt + tax - disc) * r.base / 100;
      else taxable := tax;
      end if;
      tax := taxable * r.factor / 100;
    end if;
  end loop;
end $$;

-- A new order: order, lines, open-item names, variants and the kitchen's print-queue row.
create function pos_order(p_property int, p_pos text, p_dt date, p_remark text, p_stw text, p_tbl text, p_room text,
  p_pax int, p_guest text, p_compguest text, p_uid text, p_printflag text, p_items json, p_variants json)
returns text language plpgsql as $$
declare v_ord text; v_code text;
begin
  select coalesce(max(o.order_no::int), 0) + 1 into v_ord from (select order_no from pos_order_trn where posid = p_pos
    union all select order_no from pos_order_trn_his where posid = p_pos) o;
  select pos_code into v_code from pos_pos_mst where id = p_pos;
  insert into pos_order_trn (property_id, posid, pos_code, dt, order_no, tbl, room, sts, pax, stw, uid, comp_guest, remark,
    guest, time)
  values (p_property, p_pos, v_code, p_dt, v_ord, p_tbl, coalesce(p_room, ''), 'O', coalesce(p_pax, 0), coalesce(p_stw, ''),
    p_uid, coalesce(p_compguest, ''), coalesce(p_remark, ''), coalesce(p_guest, ''), localtimestamp(0));
  insert into pos_item_trn (property_id, posid, pos_code, dt, order_no, s_no, itemid, item_code, item_desc, item_qty,
    item_rate, item_disc, taxid, item_remark, comp_type, sts, item_typ, main_item, grpid)
  select p_property, p_pos, v_code, p_dt, v_ord, (r->>8)::int, (r->>0)::int, m.item_code, coalesce(m.item_desc, ''),
    (r->>1)::numeric, (r->>2)::numeric, coalesce((r->>3)::numeric, 0), (r->>4)::int, coalesce(r->>5, ''),
    coalesce(r->>16, ''), coalesce(r->>17, ''), coalesce(r->>12, 'I'), (r->>0)::int, (r->>11)::int
  from json_array_elements(p_items) r left join pos_item_mst m on m.id = (r->>0)::int;
  insert into pos_item_deviation (property_id, posid, dt, order_no, itemid, s_no, item_desc)
  select p_property, p_pos, p_dt, v_ord, m.id, (r->>8)::int, r->>13
  from json_array_elements(p_items) r join pos_item_mst m on m.id = (r->>0)::int
  where m.item_open and coalesce(r->>13, '') <> '';
  insert into pos_variant_trn (posid, dt, order_no, itemid, s_no, variant_code, item_rate, qty)
  select p_pos, p_dt, v_ord, (r->>1)::int, (r->>2)::int, (r->>0)::int, (r->>3)::numeric, (r->>5)::numeric
  from json_array_elements(p_variants) r;
  if coalesce(p_printflag, '') <> 'N' then
    insert into pos_print_que (pos_code, ref_no, ob, flag, dt) values (p_pos, v_ord, 'O', 'O', p_dt);
  end if;
  return v_ord;
end $$;

-- A bill of the open orders p_orders: taxes per tax code, total rounded by POS_Config, settlements,
-- the orders marked billed, and the bill printer's queue row.
create function pos_bill(p_property int, p_pos text, p_dt date, p_orders text[], p_tbl text, p_stw text, p_pax int,
  p_uid text, p_guest text, p_remark text, p_printflag text, p_sett json)
returns text language plpgsql as $$
declare v_bill text; v_sub numeric; v_disc numeric; v_tax numeric; v_pax int; v_by numeric; v_strby text; v_total numeric;
begin
  select coalesce(max(b.bill_no::int), 0) + 1 into v_bill from pos_bill_trn b where b.posid = p_pos;
  create temp table bill_lines on commit drop as
  select i.taxid, i.item_qty * i.item_rate as amt, i.item_qty * i.item_rate * i.item_disc / 100 as disc
  from pos_item_trn i join pos_order_trn o on o.posid = i.posid and o.dt = i.dt and o.order_no = i.order_no
    and o.property_id = i.property_id
  where o.posid = p_pos and o.dt = p_dt and o.order_no = any(p_orders) and o.sts = 'O';
  select coalesce(sum(amt), 0), coalesce(sum(disc), 0) into v_sub, v_disc from bill_lines;
  insert into pos_tax_trn (property_id, posid, dt, bill_no, taxid, taxonamt, taxamt)
  select p_property, p_pos, p_dt, v_bill, c.id, sum(round(f.taxable, 2)), sum(round(f.tax, 2))
  from bill_lines l
  join pos_taxcode c on c.status = 'A' and c.id in (select taxcodeid from pos_taxstrutrn where taxstruid = l.taxid)
  cross join lateral pos_tax_first(l.taxid, l.amt, l.disc, c.id) f
  group by c.id;
  drop table bill_lines;
  select coalesce(sum(t.taxamt), 0) into v_tax from pos_tax_trn t where t.posid = p_pos and t.dt = p_dt and t.bill_no = v_bill;
  select round_dbl, round_by into v_by, v_strby from pos_config limit 1;
  v_total := dbo.getroundoff(v_sub - v_disc + v_tax, coalesce(v_by, 0), v_strby);
  select coalesce(p_pax, max(o.pax)) into v_pax from pos_order_trn o
  where o.posid = p_pos and o.dt = p_dt and o.order_no = any(p_orders);
  insert into pos_bill_trn (property_id, posid, dt, bill_no, bill_typ, tbl, sts, stw, pax, uid, guest, remark, total,
    roundoff, time)
  values (p_property, p_pos, p_dt, v_bill, 'D', p_tbl, 'B', coalesce(p_stw, ''), v_pax, p_uid, coalesce(p_guest, ''),
    coalesce(p_remark, ''), v_total, round(v_total - (v_sub - v_disc + v_tax), 2), localtimestamp(0));
  insert into pos_rec_trn (property_id, posid, dt, bill_no, settid, cc_no, amount)
  select p_property, p_pos, p_dt, v_bill, (r->>2)::int, r->>3, (r->>1)::numeric from json_array_elements(p_sett) r;
  update pos_order_trn o set bill_no = v_bill, sts = 'B'
  where o.posid = p_pos and o.dt = p_dt and o.order_no = any(p_orders) and o.sts = 'O';
  if coalesce(p_printflag, '') <> 'N' then
    insert into pos_print_que (pos_code, ref_no, ob, flag, dt) values (p_pos, v_bill, 'B', 'O', p_dt);
  end if;
  return v_bill;
end $$;

-- The procedures the API calls, by the stand-in's mapping: named arguments, table-valued parameters
-- as JSON arrays of rows, output parameters as result columns.
create function ordtrn(propertyid text default null, pos text default null, dt timestamp default null,
  remark text default '', steward text default '', tbl text default null, room text default '', pax int default 0,
  guest text default '', shift text default '', compguest text default null, uid text default null,
  printflag text default null, tmpitem json default '[]', tmpvariant json default '[]', ipadd text default '')
returns table (ordnn text) language sql as $$
  select pos_order(propertyid::int, pos, dt::date, remark, steward, tbl, room, pax, guest, compguest, uid, printflag,
    tmpitem, tmpvariant)
$$;

create function billsavenew(remark text default '', tbl text default null, uid text default null, guest text default '',
  cardno text default '', propertyid int default null, pos text default null, dt timestamp default null,
  gflag text default 'N', redeempoint float8 default 0, stw text default null, pax int default null,
  printflag text default null, comptype text default '', tmpitem json default '[]', tmpvariant json default '[]',
  tmptax json default '[]', tmpsett json default '[]', packingcharge numeric default 0, deliverycharge numeric default 0,
  ipadd text default '', shift text default '')
returns table (bl text) language sql as $$
  select pos_bill(propertyid, pos, dt::date, array(select distinct r->>7 from json_array_elements(tmpitem) r),
    tbl, stw, pax, uid, guest, remark, printflag, tmpsett)
$$;

create function pos_order_bill(p_property int, p_pos text, p_dt date, p_remark text, p_stw text, p_tbl text,
  p_room text, p_pax int, p_guest text, p_compguest text, p_card text, p_uid text, p_items json, p_variants json,
  p_printflag text, p_sett json)
returns table (ordno text, billno text) language plpgsql as $$
declare v_ord text; v_bill text; v_total numeric; v_session text;
begin
  v_ord := pos_order(p_property, p_pos, p_dt, p_remark, p_stw, p_tbl, p_room, p_pax, p_guest, p_compguest, p_uid, null,
    p_items, p_variants);
  v_bill := pos_bill(p_property, p_pos, p_dt, array[v_ord], p_tbl, p_stw, p_pax, p_uid, p_guest, p_remark, p_printflag,
    p_sett);
  if exists (select 1 from pos_card_master where card_no = p_card) then
    select b.total into v_total from pos_bill_trn b where b.posid = p_pos and b.dt = p_dt and b.bill_no = v_bill;
    insert into pos_rec_trn (property_id, posid, dt, bill_no, settid, cc_no, amount)
    select p_property, p_pos, p_dt, v_bill, s.id, p_card, v_total from pos_settlement_mst s where s.sett_typ = 'P'
    order by s.id limit 1;
    update pos_card_master set balance = balance - v_total where card_no = p_card;
    select d.session into v_session from pos_card_master_data d where d.card_no = p_card order by d.session desc limit 1;
    if found then
      insert into pos_card_trn_data (c_no, session, trn_refno, dt, amount) values (p_card, v_session, v_bill, p_dt, v_total);
      update pos_card_master_data set balance = balance - v_total where card_no = p_card and session = v_session;
    end if;
  end if;
  ordno := v_ord; billno := v_bill;
  return next;
end $$;

create function orderbillsavenew(propertyid int default null, pos text default null, dt timestamp default null,
  remark text default '', steward text default '', tbl text default null, room text default '', pax int default 0,
  guest text default '', shift text default '', compguest text default '', c_no text default null,
  uid text default null, coupontype text default '', couponno int default 0, ordern text default '',
  tmpitem json default '[]', tmpvariant json default '[]', printflag text default 'N', kotremark text default '',
  gflag text default 'N', tmptax json default '[]', tmpsett json default '[]', packingcharge numeric default 0,
  deliverycharge numeric default 0, ipadd text default '', redeempoint float8 default 0)
returns table (ordno text, billno text) language sql as $$
  select * from pos_order_bill(propertyid, pos, dt::date, remark, steward, tbl, room, pax, guest, compguest, c_no, uid,
    tmpitem, tmpvariant, printflag, tmpsett)
$$;
