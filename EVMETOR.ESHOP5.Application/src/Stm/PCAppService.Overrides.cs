/*
 * Extends PCAppService with the hooks its generic base class calls for price-flow sheets stored in
 * t_pc_price_flow_master and t_pc_price_flow_detail. Item queries start from GetItemsByBaseWhere
 * or GetAllQueryableItems and are narrowed by class, brand, supplier or free-text filters. Chosen
 * items pass ValidateItems, are projected into PCItemDTO or PCDetailDTO rows, and get old_price
 * filled from GetAvgCost2 by CompletePriceInfo. The Refresh methods recompute amounts on each row.
 * CreateNewMaster, CreateDetail and CreateApproveMaster build entities, and the property lists
 * name the columns written on update and approval.
 */
namespace EVMETOR.ESHOP5.Application.Stm {
    using System;
    using System.Data;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Domain.Admin.Implement;
    using EVMETOR.ESHOP5.Domain.Common.Contract;
    using EVMETOR.ESHOP5.Domain.Common.Implement;
    using EVMETOR.ESHOP5.Domain.Core;
    using EVMETOR.ESHOP5.Domain.Stm.Implement;
    using EVMETOR.ESHOP5.Entity;


    public partial class PCAppService : BaseBusinessAppService<PCMasterDTO, PCDetailDTO, PCOrderDTO, PCItemDTO, BaseBarcodeQtyDTO, t_pc_price_flow_master, t_pc_price_flow_detail> {



        //按小类查询商品
        protected virtual IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo) {

            // Returns the shared base query unchanged when id is empty or whitespace; id must not
            // be null, because Trim is called on it before the check.
            IQueryable<InnerItemInfo> items;

            //byClsNo
            items = this.GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim())) {
                // Prefix match on the class code: id "01" keeps items whose item_clsno is "01",
                // "0102" or "010305".
                items = from i in items
                        where i.item_clsno.Substring(0, id.Length) == id
                        select i;
            }
            return items;
        }

        //按品牌查询商品
        protected virtual IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo) {

            IQueryable<InnerItemInfo> items;
            string isByOneLevel;

            //byBrandNo
            items = this.GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            // An empty or whitespace id leaves the base query unfiltered; a null id throws on
            // Trim.
            if (!string.IsNullOrEmpty(id.Trim())) {
                // The system setting decides the matching mode and defaults to "0" when unset, so
                // prefix matching applies unless the setting is exactly "1".
                isByOneLevel = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(isByOneLevel)) {
                    //一层品牌查询
                    items = from i in items
                            where i.item_brand == id
                            select i;
                } else {
                    // Prefix mode: id "01" keeps brands "01" and "0105"; exact mode keeps only
                    // "01".
                    items = from i in items
                            where i.item_brand.Substring(0, id.Length) == id
                            select i;
                }
            }

            return items;
        }

        //按供应商查询商品
        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo) {

            IQueryable<InnerItemInfo> items;

            //bySupplyNo
            items = this.GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            // Supplier filtering is always an exact match on main_supcust, unlike the prefix
            // matching used for class and brand.
            if (!string.IsNullOrEmpty(id.Trim())) {
                items = from i in items
                        where i.main_supcust == id
                        select i;
            }

            return items;
        }



        /// <summary>
        /// Free-text item search: an item is kept when itemNo occurs anywhere in at least one of
        /// six fields. A null or empty itemNo returns every item from GetAllQueryableItems.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo) {

            IQueryable<InnerItemInfo> itemNameQuery = this.GetAllQueryableItems(stockNo, curOperId);
            if (!string.IsNullOrEmpty(itemNo)) {
                itemNameQuery = from i in itemNameQuery
                                where i.item_no.Contains(itemNo) || i.item_subno.Contains(itemNo) || i.item_supcust.Contains(itemNo) || i.item_rem.Contains(itemNo) || i.item_barcode.Contains(itemNo) || i.item_name.Contains(itemNo)
                                select i;
            }

            return itemNameQuery;
        }

        /// <summary>
        /// All three conditions must hold: item_stock is "1", sale_flag is not "2" and combine_sta
        /// is not "1". The filter is only composed here, so nothing runs until the caller
        /// enumerates it.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items) {
            items = (from e in items
                     where e.item_stock == "1"
                     where e.sale_flag != "2"
                     where e.combine_sta != "1"
                     select e);
            return items;
        }

        /// <summary>
        /// Lists items that fail the stock or sale-flag checks in msg and always returns true, so
        /// callers learn of problems only through msg. An empty result sets msg to an empty string.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg) {
            items = (from e in items
                     where e.item_stock != "1" || e.sale_flag == "2" || e.sale_flag == "3"
                     select e);
            // ToList runs the query once; the loop below works on the loaded rows.
            List<InnerItemInfo> list = items.ToList();
            if (list.Count <= 0) {
                msg = string.Empty;
            } else {
                string itemStockStr = string.Empty;
                string combineStaStr = string.Empty;
                string saleFlagStr3 = string.Empty;
                string saleFlagStr2 = string.Empty;
                msg = string.Empty;
                // Each item goes into one group only: a non-"1" item_stock is tested first, then
                // sale_flag "3", then "2". For example, an item with item_stock "0" and sale_flag
                // "3" is listed only in the first group.
                foreach (InnerItemInfo dto in list) {
                    if (dto.item_stock != "1") {
                        if (string.IsNullOrWhiteSpace(combineStaStr)) {
                            combineStaStr = "<br>不管理库存并且非捆绑商品：";
                        }
                        combineStaStr += string.Format("{0},", dto.item_no);
                        continue;
                    }
                    if (dto.sale_flag == "3") {
                        if (string.IsNullOrWhiteSpace(saleFlagStr3)) {
                            saleFlagStr3 = "<br>已停购：";
                        }
                        saleFlagStr3 += string.Format("{0},", dto.item_no);
                        continue;
                    }
                    if (dto.sale_flag == "2") {
                        if (string.IsNullOrWhiteSpace(saleFlagStr2)) {
                            saleFlagStr2 = "<br>已淘汰：";
                        }
                        saleFlagStr2 += string.Format("{0},", dto.item_no);
                        continue;
                    }
                }
                if (!string.IsNullOrWhiteSpace(itemStockStr)) {
                    itemStockStr = itemStockStr.Substring(0, itemStockStr.Length - 1);
                    msg += itemStockStr + "。";
                }
                // Each non-empty group loses its trailing comma and gets "。" appended. Groups are
                // joined in a fixed order, so with items A and B in the first group msg ends as
                // "<label>A,B。".
                if (!string.IsNullOrWhiteSpace(combineStaStr)) {
                    combineStaStr = combineStaStr.Substring(0, combineStaStr.Length - 1);
                    msg += combineStaStr + "。";
                }
                if (!string.IsNullOrWhiteSpace(saleFlagStr3)) {
                    saleFlagStr3 = saleFlagStr3.Substring(0, saleFlagStr3.Length - 1);
                    msg += saleFlagStr3 + "。";
                }
                if (!string.IsNullOrWhiteSpace(saleFlagStr2)) {
                    saleFlagStr2 = saleFlagStr2.Substring(0, saleFlagStr2.Length - 1);
                    msg += saleFlagStr2 + "。";
                }
            }
            return true;
        }


        /// <summary>
        /// Builds filter expressions from the query dictionary. Import callers pass plain values;
        /// other callers pass objects whose ToObject&lt;string&gt;() gives the string. A call that
        /// passes only the dictionary binds to the overload at the end of the class, because C#
        /// prefers the candidate that needs no default arguments.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams, bool isImportOper = false) {


            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();

            // A missing key yields "", which skips that filter below.
            string cls = dicQueryParams.ContainsKey("cls") ? isImportOper ? dicQueryParams["cls"] : ((dynamic)dicQueryParams["cls"]).ToObject<string>() : "";
            string brand = dicQueryParams.ContainsKey("brand") ? isImportOper ? dicQueryParams["brand"] : ((dynamic)dicQueryParams["brand"]).ToObject<string>() : "";
            string branch = dicQueryParams.ContainsKey("branchNo") ? isImportOper ? dicQueryParams["branchNo"] : ((dynamic)dicQueryParams["branchNo"]).ToObject<string>() : "";

            //小类
            if (!string.IsNullOrEmpty(cls)) {
                // A comma-separated list such as "01,02" becomes two entries. A single entry is
                // matched as a prefix, and several entries go to BuildContainsExpression over
                // item_clsno.
                string[] arrayCls = cls.Split(',');
                if (arrayCls.Any()) {
                    if (arrayCls.Count() == 1) {
                        // The value is wrapped in an anonymous object so the expression captures
                        // it through a member access.
                        var objCls = new { str = arrayCls[0] };
                        whereExprs.Add((e) => e.item_clsno.StartsWith(objCls.str));
                    } else {
                        whereExprs.Add(BuildContainsExpression<InnerItemInfo, string>(e => e.item_clsno, "item_clsno", arrayCls));
                    }
                }
            }
            //品牌
            if (!string.IsNullOrEmpty(brand)) {
                string[] arrayBrand = brand.Split(',');
                if (arrayBrand.Any()) {
                    if (arrayBrand.Count() == 1) {
                        var objBrand = new { str = arrayBrand[0] };
                        whereExprs.Add((e) => e.item_brand.StartsWith(objBrand.str));
                    } else {
                        whereExprs.Add(BuildContainsExpression<InnerItemInfo, string>(e => e.item_brand, "item_brand", arrayBrand));
                    }
                }
            }

            //营业组经营权限控制
            if (!string.IsNullOrEmpty(branch)) {
                // One database lookup on the trimmed branch number. Only a branch found with
                // trade_type "6" adds the try_flag == "1" restriction; an unknown branch adds
                // nothing.
                var firstBranchInfo = base.Repository.t_bd_branch_info.FirstOrDefault(t => t.branch_no == branch.Trim());
                if (firstBranchInfo != null && firstBranchInfo.trade_type == "6") {
                    whereExprs.Add(t => t.try_flag.Trim() == "1");
                }
            }

            return whereExprs;
        }

        /// <summary>
        /// Names the master columns listed for an update: branch, memo and operation date.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pc_price_flow_master, object>>> GetMasterUpdateProperties() {
            List<Expression<Func<t_pc_price_flow_master, object>>> properties = new List<Expression<Func<t_pc_price_flow_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.oper_date);
            return properties;
        }

        /// <summary>
        /// Names the detail columns listed for an update, including both prices and the stock
        /// quantity.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pc_price_flow_detail, object>>> GetDetailUpdateProperties() {
            List<Expression<Func<t_pc_price_flow_detail, object>>> properties = new List<Expression<Func<t_pc_price_flow_detail, object>>>();
            properties.Add(e => e.flow_id);
            properties.Add(e => e.row_id);
            properties.Add(e => e.item_no);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.new_price);
            properties.Add(e => e.old_price);
            properties.Add(e => e.stock_qty);
            return properties;
        }

        /// <summary>
        /// Always returns exactly one footer row with item_no set to the total label. Null
        /// quantities and differences count as zero: stock_qty 10, null and 5 give 15. A null or
        /// empty list gives a row with no totals set.
        /// </summary>
        public override List<PCDetailDTO> GetFooterDTO(List<PCDetailDTO> details) {

            List<PCDetailDTO> footer = new List<PCDetailDTO>();
            if (details != null && details.Count > 0) {
                decimal totalQty = 0;
                decimal totalPriceDiff = 0;
                foreach (PCDetailDTO dto in details) {
                    totalQty += dto.stock_qty.GetValueOrDefault();
                    totalPriceDiff += dto.price_diff.GetValueOrDefault();
                }
                var detailDTOFooter = new PCDetailDTO();
                detailDTOFooter.item_no = "合计";
                detailDTOFooter.stock_qty = totalQty;
                detailDTOFooter.price_diff = totalPriceDiff;
                footer.Add(detailDTOFooter);
            }
            if (footer.Count == 0) {
                var detailDTOFooter = new PCDetailDTO();
                detailDTOFooter.item_no = "合计";
                footer.Add(detailDTOFooter);
            }

            return footer;
        }

        /// <summary>
        /// These three columns match the fields CreateApproveMaster sets on the approval entity.
        /// </summary>
        protected override List<Expression<Func<t_pc_price_flow_master, object>>> GetMasterApproveProperties() {
            List<Expression<Func<t_pc_price_flow_master, object>>> updateExprs = new List<Expression<Func<t_pc_price_flow_master, object>>>();
            updateExprs.Add(e => e.approve_flag);
            updateExprs.Add(e => e.confirm_man);
            updateExprs.Add(e => e.work_date);
            return updateExprs;
        }

        #region New and Update

        /// <summary>
        /// Returns null for a null DTO. The sheet number comes from the sheet-number service with
        /// prefix "PC" and the caller's branchNo, while branch_no is taken from dto.branchNo.
        /// </summary>
        protected override t_pc_price_flow_master CreateNewMaster(PCMasterDTO dto, string operId, string branchNo) {

            if (dto == null) {
                return null;
            } else {
                var master = new t_pc_price_flow_master();
                master.sheet_no = this._sheetNoSrv.GetSheetNo("PC", branchNo);
                master.trans_no = "PC";
                // branch_flag is the four characters after the two-character prefix, so for a
                // sheet number "PCABCD0001" it is "ABCD". The sheet number must be at least six
                // characters long, or Substring throws.
                master.branch_flag = master.sheet_no.Substring(2, 4);
                master.branch_no = dto.branchNo;
                master.oper_date = DateTime.Now;
                master.approve_flag = ApproveFlag.NotApproved;
                master.oper_id = operId;
                master.memo = dto.memo;
                return master;
            }
        }

        /// <summary>
        /// price_type is always "1". A null dto.price is stored as a new_price of 0, not as null.
        /// </summary>
        protected override t_pc_price_flow_detail CreateDetail(string sheetNo, PCDetailDTO dto) {
            t_pc_price_flow_detail detail = new t_pc_price_flow_detail();
            detail.flow_id = dto.flow_id;
            detail.row_id = dto.row_id;
            detail.item_no = dto.item_no;
            detail.old_price = dto.old_price;
            detail.stock_qty = dto.stock_qty;
            detail.sheet_no = sheetNo;
            detail.price_type = "1";
            detail.new_price = dto.price.HasValue ? dto.price : 0;
            return detail;
        }
        #endregion

        #region Approve
        /// <summary>
        /// Builds a partial master carrying the key, branch fields, time_stamp and import_flag from
        /// the DTO, plus the approver, the current time and the Approved flag.
        /// </summary>
        protected override t_pc_price_flow_master CreateApproveMaster(PCMasterDTO dto, string operId, string branchNo) {
            if (dto == null) {
                return null;
            } else {
                var master = new t_pc_price_flow_master();
                master.sheet_no = dto.sheet_no;
                master.branch_no = dto.branchNo;
                master.branch_flag = dto.branch_flag;
                master.time_stamp = dto.time_stamp;
                master.confirm_man = operId;
                master.work_date = DateTime.Now;
                master.import_flag = dto.import_flag;
                master.approve_flag = ApproveFlag.Approved;
                return master;
            }
        }

        #endregion

        /// <summary>
        /// The projection runs inside the query, and ToList executes it. Both cost_price and
        /// old_price start from avg_cost, and price_diff starts at 0.
        /// </summary>
        protected override List<PCItemDTO> Convert2ItemDTO(IQueryable<DistinctInnerItemInfo> items) {
            var dtos = from item in items
                       select new PCItemDTO {
                           item_no = item.item_no,
                           item_name = item.item_name,
                           item_rem = item.item_rem,
                           item_supcust = item.item_supcust,
                           item_subno = item.item_subno,
                           item_size = item.item_size,
                           item_price = item.item_price,
                           spec = item.purchase_spec,
                           tax = item.purchase_tax,
                           unit_no = item.unit_no,
                           valid_days = item.valid_days,
                           pro_code1 = item.pro_code1,
                           pro_code2 = item.pro_code2,
                           pro_code3 = item.pro_code3,
                           pro_code4 = item.pro_code4,
                           pro_code5 = item.pro_code5,
                           pro_code6 = item.pro_code6,
                           stock_type = item.stock_type,
                           price = item.price,
                           cost_price = item.avg_cost,
                           sale_price = item.sale_price,
                           old_price = item.avg_cost,
                           price_diff = 0,
                           stock_qty = item.stock_qty
                       };
            return dtos.ToList();
        }

        /// <summary>
        /// Unlike the single-item overload, this projection leaves old_price, price_diff and
        /// stock_qty unset.
        /// </summary>
        protected override List<PCDetailDTO> Convert2TDetailDTO(IQueryable<DistinctInnerItemInfo> items) {
            var dtos = from item in items
                       select new PCDetailDTO {
                           item_no = item.item_no,
                           item_name = item.item_name,
                           item_rem = item.item_rem,
                           item_supcust = item.item_supcust,
                           item_subno = item.item_subno,
                           item_size = item.item_size,
                           spec = item.purchase_spec,
                           tax = item.purchase_tax,
                           unit_no = item.unit_no,
                           item_price = item.item_price,
                           pro_code1 = item.pro_code1,
                           pro_code2 = item.pro_code2,
                           pro_code3 = item.pro_code3,
                           pro_code4 = item.pro_code4,
                           pro_code5 = item.pro_code5,
                           pro_code6 = item.pro_code6,
                           large_qty = 0,
                           real_qty = 0,
                           price = item.price,
                           cost_price = item.avg_cost,
                           sub_amt = 0,
                           tax_amt = 0,
                           memo = ""
                       };
            return dtos.ToList();
        }

        /// <summary>
        /// In-memory counterpart of the list projection that also copies stock_qty and zeroes
        /// price_diff.
        /// </summary>
        protected override PCDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item) {
            var dto = new PCDetailDTO() {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                price_diff = 0,
                stock_qty = item.stock_qty,
                large_qty = 0,
                real_qty = 0,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                tax_amt = 0,
                memo = ""
            };
            return dto;
        }

        /// <summary>
        /// large_qty is real_qty divided by spec, with a null spec treated as 1, so real_qty 24 and
        /// spec 12 give 2. tax_amt takes the tax share out of a tax-inclusive amount: price 11.3
        /// and real_qty 10 give sub_amt 113, and with tax 0.13 the result is 113 × 0.13 / 1.13 =
        /// 13.
        /// </summary>
        protected override void RefreshScanDetailDTO(PCDetailDTO d)
        {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            // sub_amt must be set before tax_amt, which reads it.
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }

        /// <summary>
        /// Same arithmetic as RefreshScanDetailDTO, applied to item-picker rows.
        /// </summary>
        protected override void RefreshItemDTO(PCItemDTO d) {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }

        /// <summary>
        /// Same arithmetic applied to imported detail rows when no column map is given.
        /// </summary>
        protected override void RefreshImportDetailDTO(PCDetailDTO d) {
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }

        /// <summary>
        /// Only mapped columns whose dest is "real_qty" or "price" are read from the row; other
        /// mappings are ignored. The amounts are recomputed after the loop so they use the imported
        /// values.
        /// </summary>
        protected override void RefreshImportDetailDTO(PCDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData) {
            foreach (ImportColumnMap m in columnMaps) {
                switch (m.dest) {
                    case "real_qty":
                        // m.source names the DataRow column, and SIConverter.TryDec converts the
                        // cell value.
                        d.real_qty = SIConverter.TryDec(importData[m.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[m.source]);
                        break;
                }
            }
            d.large_qty = d.real_qty.GetValueOrDefault(0) / d.spec.GetValueOrDefault(1);
            d.sub_amt = d.price.GetValueOrDefault(0) * d.real_qty.GetValueOrDefault(0);
            d.tax_amt = d.sub_amt.GetValueOrDefault(0) * d.tax.GetValueOrDefault(0) / (1 + d.tax.GetValueOrDefault(0));
        }

        /// <summary>
        /// Returns 0 with msg set when the item is rejected and 1 when it is accepted. validItems
        /// is the same list instance as the input, or a new empty list when the input is null.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg) {

            validItems = new List<InnerItemInfo>();
            items = items ?? new List<InnerItemInfo>();

            // A null or empty list means the item number matched nothing.
            if (items.Count == 0) {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            InnerItemInfo first = items.First();
            // Only the first item's combine_sta is checked.
            if (first.combine_sta == "1") {
                msg = string.Format("商品【{0}】是捆绑商品，禁止发生成本调价业务！", itemNo);
                return 0;
            }
            // Looks for any combination row whose component is itemNo and whose parent item has
            // combine_sta "4". A match rejects the item even though the item itself passed the
            // check above.
            if (this.Repository.t_bd_item_info.Join(
                this.Repository.t_bd_item_combsplit,
                i => i.item_no,
                c => c.comb_item_no,
                (i, c) => new { i, c }).Where(t => t.i.combine_sta == "4" && t.c.item_no == itemNo).Select(t => 1).Any()) {
                msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生成本调价业务！", itemNo);
                return 0;

            }

            // Runs on the loaded list before it is handed back through validItems.
            this.DistinctQueryableItems(items);
            validItems = items;
            return 1;
        }

        /// <summary>
        /// Loads every detail row of the sheet in one query; an unknown sheet number yields an
        /// empty list.
        /// </summary>
        public override List<t_pc_price_flow_detail> GetDetailBySheetNo(string sheetNo) {
            return this.Repository.t_pc_price_flow_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        public override void CompletePriceInfo(List<PCDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo) {

            List<string> itemnoLst = items.Select(p => p.item_no).ToList();
            // Average costs are fetched in one call for all item numbers rather than one call per
            // item.
            List<PriceDTO> salePriceLst = this.GetAvgCost2(itemnoLst, stockNo);

            items.ForEach(p => {
                string itemno = p.item_no;
                // An item that GetAvgCost2 returns no entry for keeps its old_price. If it returns
                // several entries, the first one wins. The lookup scans the whole list for each item.
                var salePriceRow = salePriceLst.FirstOrDefault(s => s.item_no == itemno);
                if (salePriceRow != null) {
                    p.old_price = salePriceRow.price;
                }
            });
        }

        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo) {

            List<string> itemnoLst = items.Select(p => p.item_no).ToList();
            // The InnerItemInfo rows are changed in place, and nothing is returned.
            List<PriceDTO> salePriceLst = this.GetAvgCost2(itemnoLst, stockNo);
            items.ForEach(p => {
                string itemno = p.item_no;
                // Same lookup as the detail overload: an item without an average-cost entry keeps
                // its old_price.
                var salePriceRow = salePriceLst.FirstOrDefault(s => s.item_no == itemno);
                if (salePriceRow != null) {
                    p.old_price = salePriceRow.price;
                }
            });
        }


        /// <summary>
        /// Used by any call that passes only the dictionary. Its single filter excludes items whose
        /// sale_flag is "2" or "3", whatever the dictionary holds.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams) {

            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = new List<Expression<Func<InnerItemInfo, bool>>>();

            //停购、淘汰的不能选择
            whereExprs.Add((t) => t.sale_flag != "2" && t.sale_flag != "3");
            return whereExprs;
        }
    }
}
