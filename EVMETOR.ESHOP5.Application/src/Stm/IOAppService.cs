/*
 * Maps the "IO" warehouse sheet between its DTOs and the t_im_sheet_master and t_im_sheet_detail
 * entities by overriding hooks of the generic sheet business service. It supplies the base with an
 * IOValidator and calls a sheet-number service when a new master is built. It also builds the SQL
 * that loads a sheet's detail rows with item, barcode, price and stock columns. Several methods
 * fill prices, stock and footer totals for the grid. Others check items before they enter a sheet
 * and decide which detail fields count as an edit.
 */
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO,BaseBarcodeQtyDTO ,t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Views the base class's SheetValidator as IIOValidator. The constructor hands the base an
        /// IOValidator, but if the stored validator does not implement IIOValidator the cast throws
        /// InvalidCastException.
        /// </summary>
        protected virtual IIOValidator Validator {
            get{ return (IIOValidator)this.SheetValidator;}
        }

        private IIOSetting _ioSetSrv;

        /// <summary>
        /// Created in the constructor. CreateNewMaster uses it to get the sheet number of each new
        /// master.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// Each service instance gets its own validator and its own settings and sheet-number
        /// service objects, built directly here rather than passed in.
        /// </summary>
        public IOAppService()
            :base(new IOValidator())
        {
            _ioSetSrv = new IOSetting();
            _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
        }

        /// <summary>
        /// A null dto yields null. Otherwise the master starts unapproved with order status Not,
        /// and it is stamped with the current time and the operator.
        /// </summary>
        protected override t_im_sheet_master CreateNewMaster(IOMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto) { return null; }
            t_im_sheet_master model = new t_im_sheet_master();
            model.branch_no = dto.branch_no;
            model.order_man = dto.order_man;
            model.memo = dto.memo;
            model.supcust_no = dto.sup_no;
            model.d_branch_no = dto.d_branch_no;
            model.oper_date = DateTime.Now;
            model.oper_id = operId;
            model.time_stamp = dto.time_stamp;
            model.voucher_no = dto.voucher_no;
            // The number is requested with type "IO" and the caller's branchNo, not dto.branch_no.
            // The same login branch is stored in branch_flag on the next line.
            model.sheet_no = _sheetNoSrv.GetSheetNo("IO", branchNo);
            model.branch_flag = branchNo;
            model.approve_flag = ApproveFlag.NotApproved;
            model.order_status = OrderStatus.Not;
            // 新增！
            model.db_no = "+";
            // trans_no uses the same "IO" code as the sheet number request above.
            model.trans_no = "IO";
            return model;
        }

        /// <summary>
        /// Unlike CreateNewMaster, this has no null check, so a null dto throws
        /// NullReferenceException. Any edit sets approve_flag and order_status back to unapproved
        /// and Not. Operator and date fields are not set here.
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(IOMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master model = new t_im_sheet_master();
            model.sheet_no = dto.sheet_no;
            model.branch_no = dto.branch_no;
            model.d_branch_no = dto.d_branch_no;
            model.voucher_no = dto.voucher_no;
            model.memo = dto.memo;
            model.supcust_no = dto.sup_no;
            model.order_man = dto.order_man;
            model.time_stamp = dto.time_stamp;
            model.approve_flag = ApproveFlag.NotApproved;
            model.order_status = OrderStatus.Not;
            return model;
        }

        /// <summary>
        /// Copies the sheet number and stored values from the new master back to the DTO, so the
        /// caller sees what was saved.
        /// </summary>
        protected override void DealNewReturnMasterDTO(IOMasterDTO mstDTO, t_im_sheet_master master, 
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// After an update, only the modifier's name and the new time_stamp go back to the DTO.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(IOMasterDTO mstDTO, t_im_sheet_master master, 
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// The DTO's price is stored as valid_price. sub_amt is copied as sent, and FreshDeatil
        /// computes it as price times real_qty. A null item_no makes Trim throw
        /// NullReferenceException.
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, IODetailDTO dto)
        {
            t_im_sheet_detail model = new t_im_sheet_detail();
            model.flow_id = dto.flow_id;
            model.row_id = dto.row_id;
            // 商品编号不能使用带空格的商品编号！
            model.item_no = dto.item_no.Trim();
            model.large_qty = dto.large_qty;
            model.sale_price = dto.sale_price;
            model.memo = dto.memo;
            model.real_qty = dto.real_qty;
            model.sheet_no = sheetNo;
            model.sub_amt = dto.sub_amt;
            model.tax = dto.tax;
            model.valid_price = dto.price;
            return model;
        }

        /// <summary>
        /// A null dto yields null. Approval records the operator as confirm_man and the current
        /// time as work_date. memo is not carried over.
        /// </summary>
        protected override t_im_sheet_master CreateApproveMaster(IOMasterDTO dto, string operId, string branchNo)
        {
            if (null == dto) { return null; }
            t_im_sheet_master model = new t_im_sheet_master();
            model.sheet_no = dto.sheet_no;
            model.branch_no = dto.branch_no;
            model.d_branch_no = dto.d_branch_no;
            model.voucher_no = dto.voucher_no;
            model.supcust_no = dto.sup_no;
            model.order_man = dto.order_man;
            model.time_stamp = dto.time_stamp;
            model.confirm_man = operId;
            model.work_date = DateTime.Now;
            // 审核即为通过！
            model.approve_flag = ApproveFlag.Approved;
            return model;
        }

        /// <summary>
        /// confirm_man comes from operId, not from the master, and isApproved is set to true for
        /// the caller.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(IOMasterDTO mstDTO, t_im_sheet_master master,
            string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        protected override IOMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new IOMasterDTO();
        }

        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo,string orderBy)
        {
            StringBuilder sql = new StringBuilder();

            // real_qty is the barcode quantity, not detail.real_qty. sale_price falls back to the
            // destination branch's price when the stored one is null or 0, and vip_price falls
            // back the same way. sub_amt is valid_price times quantity. tax_amt takes the tax out
            // of that gross amount, so 113 at tax 0.13 gives 13. avg_rate is (sale amount minus
            // cost amount) over sale amount, using the raw detail.sale_price with 1 as the divisor
            // when that is 0: price 10, cost 8, quantity 5 gives 10/50 = 0.2. The stock sums use a
            // LIKE prefix on the branch number.
            sql.Append(@"
                SELECT detail.flow_id,
		                detail.row_id,
		                RTRIM(detail.item_no) AS item_no,
		                detail.item_no,
		                bd.item_name,
		                bd.item_size,
		                bd.item_subno,
		                bd.item_rem,
		                bd.item_supcust,
		                ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,
		                bd.package_ratio,
		                bd.price AS item_price,
		                bd.purchase_spec AS spec,
		                bd.unit_no,
		                isnull(barcodeQty.qty,0.00) AS real_qty,
		                sup.sup_name,
		                bd.item_clsno,
		                cls.item_clsname,
		                detail.sheet_no,
		                detail.memo,
                        ( CASE WHEN ISNULL(detail.sale_price, 0.00) = 0.00
                               THEN ISNULL(branchPrice.sale_price, 0.00)
                               ELSE detail.sale_price
                          END ) AS sale_price ,
		                (CASE when ISNULL(branchPrice.vip_price,0.00) = 0.00 THEN ISNULL(bd.vip_price,0.00) ELSE branchPrice.vip_price end) AS vip_price,
		                master.branch_no,
		                master.d_branch_no,
		                bd.stock_type,
		                (ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) AS sub_amt,	
		                detail.tax,
		                detail.valid_price AS price,
		                bd.valid_days,
		                isnull((SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(master.branch_no) + '%' AND stock.item_barcode = barcode.item_barcode),0.00) AS my_stock,
		                isnull((SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE RTRIM(master.d_branch_no) + '%' AND stock.item_barcode = barcode.item_barcode),0.00) AS other_stock,
		                bd.product_area,
		                isnull(target.place_no,'') as place_no,
		                isnull(place.place_name,'') as place_name,
		                branchPrice.base_price,
		                barcode.item_barcode,
		                bd.item_brand,
		                brand.item_brandname,
		                bd.item_clsno,
		                cls.item_clsname,
		                bd.main_supcust,
		                color.color_id,
		                color.color_name,
		                size.size_id,
		                size.size_name,
		                bd.lining_no,
		                lining.lining_name,
		                bd.fabric_no,
		                fabric.fabric_name,
		                bd.item_picture,
                        ( ( CASE WHEN ISNULL(detail.sale_price, 0.00) = 0.00
                                 THEN ISNULL(branchPrice.sale_price, 0.00)
                                 ELSE detail.sale_price
                            END ) ) * ISNULL(barcodeQty.qty, 0.00) AS sale_total ,
		                ((ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) * detail.tax / (1+ detail.tax)) AS tax_amt,
		                ((detail.sale_price * isnull(barcodeQty.qty,0.00) - ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00)) / (CASE WHEN ISNULL(detail.sale_price * isnull(barcodeQty.qty,0.00),0.00) = 0.00 THEN 1 ELSE ISNULL(detail.sale_price * isnull(barcodeQty.qty,0.00),0.00) end )) AS avg_rate,
                        isnull(size.sort_no,0) as sort_no
                FROM t_im_sheet_detail detail
                INNER JOIN dbo.t_im_sheet_master master ON master.sheet_no=detail.sheet_no AND detail.sheet_no=@sheetNo
                LEFT JOIN t_im_sheet_barcode_qty barcodeQty ON detail.sheet_no = barcodeQty.sheet_no AND detail.item_no = barcodeQty.item_no
                LEFT JOIN t_bd_item_barcode barcode ON barcodeQty.item_barcode = barcode.item_barcode
                LEFT JOIN t_bd_color_code color ON barcode.color_id=color.color_id
                LEFT JOIN t_bd_size_code size ON barcode.size_id = size.size_id
                LEFT JOIN t_bd_item_info bd ON detail.item_no = bd.item_no
                LEFT JOIN t_bd_fabric_code fabric ON bd.fabric_no = fabric.fabric_id
                LEFT JOIN t_bd_lining_code lining ON bd.lining_no = lining.lining_id
                LEFT JOIN t_pc_branch_price branchPrice ON detail.item_no = branchPrice.item_no AND master.d_branch_no = branchPrice.branch_no
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN t_bd_supcust_info sup ON bd.main_supcust = sup.supcust_no
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id
                left join (select branch_no,item_no, item_barcode,max(place_no) AS place_no FROM t_im_stock_target GROUP BY branch_no,item_no, item_barcode) as target on master.branch_no = target.branch_no and detail.item_no = target.item_no and barcodeQty.item_barcode = target.item_barcode --只取其中一条
                left join t_bd_item_place place on target.place_no=place.place_no
			");

            // orderBy is appended verbatim after the last join, so it must carry its own leading
            // space and ORDER BY keyword. Without it, rows follow row_id.
            if (!string.IsNullOrEmpty(orderBy))
            {
                sql.Append(orderBy);
            }
            else
            {
                sql.Append(" ORDER BY detail.row_id");
            }
            return sql.ToString();
        }

        /// <summary>
        /// The price is first reset to 0, so no stale value survives. It is then looked up with
        /// price type "3" for the branchNo query parameter, which is an empty string when the key
        /// is absent. Only when that gives nothing or a value not above 0 is type "0" tried. If
        /// both are empty, the price stays 0. loginBranchNo is not used.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> list_price = base.getItemPriceBase(new List<string>() { obj.item_no }, branchNo, "3");
            obj.price = 0;
            if (list_price.Any())
            {
                obj.price = list_price.First().price;
            }

            if (obj.price > 0)
            {
                return;
            }

            List<PriceDTO> list_sale_price = base.getItemPriceBase(new List<string>() { obj.item_no }, branchNo, "0");
            if (list_sale_price.Any())
            {
                obj.price = list_sale_price.First().price;
            }
        }

        /// <summary>
        /// Both lookups use query parameters rather than loginBranchNo, and a missing key is passed
        /// on as an empty string. stock_qty is for branchNo and other_stock is for fromBranchNo.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }
        /// <summary>
        /// Always returns exactly one row labelled as the total. With items it holds the sums of
        /// the five numeric fields, with nulls counted as 0. For a null or empty list the row has
        /// only the label and default values.
        /// </summary>
        public override List<IODetailDTO> GetFooterDTO(List<IODetailDTO> details)
        {
            List<IODetailDTO> footer = new List<IODetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal large_qty = 0;
                decimal real_qty = 0;
                decimal sub_amt = 0;
                decimal sale_total = 0;
                decimal tax_amt = 0;
                foreach (IODetailDTO p in details)
                {
                    large_qty += p.large_qty.GetValueOrDefault();
                    real_qty += p.real_qty.GetValueOrDefault();
                    sub_amt += p.sub_amt.GetValueOrDefault();
                    sale_total += p.sale_total.GetValueOrDefault();
                    tax_amt += p.tax_amt.GetValueOrDefault();
                }

                IODetailDTO m = new IODetailDTO();
                m.item_no = "合计";
                m.large_qty = large_qty;
                m.real_qty = real_qty;
                m.sub_amt = sub_amt;
                m.sale_total = sale_total;
                m.tax_amt = tax_amt;
                footer.Add(m);
            }
            if (footer.Count == 0)
            {
                IODetailDTO m = new IODetailDTO();
                m.item_no = "合计";
                footer.Add(m);
            }
            return footer;
        }

        /// <summary>
        /// Item entry, scanning and import all share CreateBaseWhereExpr, so they apply the same
        /// conditions.
        /// </summary>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Price is the average cost at the dBranchNo branch. sale_price is price type "2" at
        /// stockNo. An empty result leaves that field as it was.
        /// </summary>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            var otherStockNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> list_avg_cost = this.GetAvgCost(new List<string>() { item.item_no }, otherStockNo);
            List<PriceDTO> list_sale_price = base.getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");

            if (list_avg_cost.Any())
            {
                item.price = list_avg_cost.First().price;
            }

            if (list_sale_price.Any())
            {
                item.sale_price = list_sale_price.First().price;
            }
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Looks prices up once for the whole list instead of once per item. Rows are matched by
        /// item_no, so if a list has several rows for one item, the first one wins. A null items
        /// list throws.
        /// </summary>
        public override void CompletePriceInfo(List<IODetailDTO> items, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            List<String> itemNoLst = items.Select(p => { return p.item_no; }).ToList();

            var otherStockNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = this.GetAvgCost(itemNoLst, otherStockNo);
            List<PriceDTO> salePriceLst = base.getItemPriceBase(itemNoLst, stockNo, "2");

            items.ForEach(p =>
            {
                var item_no = p.item_no;
                // An item without an entry in a price list keeps that price unchanged.
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (priceRow != null)
                {
                    p.price = priceRow.price;
                }
                var salePriceRow = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePriceRow != null)
                {
                    p.sale_price = salePriceRow.price;
                }
            }
            );
        }

        /// <summary>
        /// Same lookups as the detail overload: average cost at dBranchNo and price type "2" at
        /// stockNo.
        /// </summary>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams,
            string curOperId, string curBranchNo)
        {
            List<String> itemNoLst = items.Select(p => { return p.item_no; }).ToList();

            var otherStockNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            List<PriceDTO> priceLst = this.GetAvgCost(itemNoLst, otherStockNo);
            List<PriceDTO> salePriceLst = base.getItemPriceBase(itemNoLst, stockNo, "2");

            items.ForEach(p =>
            {
                var item_no = p.item_no;
                // Same rule as the detail overload: a missing average cost or sale price leaves
                // that price unchanged.
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (priceRow != null)
                {
                    p.price = priceRow.price;
                }
                var salePriceRow = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePriceRow != null)
                {
                    p.sale_price = salePriceRow.price;
                }
            }
            );
        }

        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// Returns an empty list, so the three hooks above add no extra filter beyond the base
        /// service's own.
        /// </summary>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            List<Expression<Func<InnerItemInfo, bool>>> whereExprs = 
                new List<Expression<Func<InnerItemInfo, bool>>>();
            return whereExprs;
        }

        /// <summary>
        /// The checks run in order, and the first failure sets msg and returns false. status must
        /// be "1". The item must either manage stock (item_stock "1") or be a bundle (combine_sta
        /// "1"). sale_flag "2" marks an obsolete item, which is rejected.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许发生仓库业务！", item.item_no);
                return false;
            }
            if (item.item_stock!="1" && item.combine_sta!="1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生仓库业务！", item.item_no);
                return false;
            }
            if (item.sale_flag =="2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！",item.item_no);
                return false;
            }
            return true;
        }
        /// <summary>
        /// spec and tax come from the purchase fields, and cost_price from avg_cost. price and
        /// sale_price are whatever CompletePriceInfo has already set on the item.
        /// </summary>
        protected override IOItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            IOItemDTO itemDTO = new IOItemDTO()
            {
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
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price =item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty
            };
            return itemDTO;
        }
        /// <summary>
        /// A new detail row starts with zero quantities and amounts and an empty memo. FreshDeatil
        /// computes sub_amt once a quantity is entered. Prices are taken from the item as already
        /// completed.
        /// </summary>
        protected override IODetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            return new IODetailDTO()
            {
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
                stock_type = item.stock_type,
                product_area = item.product_area,
                large_qty= 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                fabric_name = item.fabric_name,
                lining_name = item.lining_name
            };
        }

        /// <summary>
        /// sub_amt is price times real_qty, with a null value counted as 0: price 12.5 and quantity
        /// 4 give 50. The three flag arguments do not change the result.
        /// </summary>
        protected override void FreshDeatil(IODetailDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt )
        {
            d.sub_amt = (d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault());
        }
        
        /// <summary>
        /// Uses the same formula as FreshDeatil, applied to the item DTO.
        /// </summary>
        protected override void FreshItem(IOItemDTO d, bool bFreshItem, decimal? decFreshAmt, bool bFreshWgt)
        {
            d.sub_amt = (d.price.GetValueOrDefault() * d.real_qty.GetValueOrDefault());
        }

        /// <summary>
        /// Only item_no, valid_price, real_qty and memo count as a change. A row that differs only
        /// in large_qty, sale_price, tax or sub_amt is reported as unchanged.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            if (originModel.valid_price != model.valid_price)
            {
                return true;
            }
            if (originModel.real_qty != model.real_qty)
            {
                return true;
            }
            if (originModel.memo != model.memo)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Changes and returns the stored entity itself. It copies the four compared fields plus
        /// sub_amt, so large_qty, sale_price and tax keep their stored values.
        /// </summary>
        protected override t_im_sheet_detail CreateUpdateDetail(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;
            return originModel;
        }
    }
}
