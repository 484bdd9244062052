/*
 * Supplies the purchase-sheet overrides of the base sheet service. It builds the SQL that reads a
 * sheet's detail rows joined to barcode quantities, item master data and stock, and maps sort keys
 * to ORDER BY clauses. It fills price and stock figures on reference, item and detail objects,
 * filters and checks items that may be purchased, and converts item records into item and detail
 * DTOs. After create, update and approve, the Deal…ReturnMasterDTO hooks copy only the fields that
 * the operation changed from the saved entity onto the returned DTO. Price lookups go through
 * GetSchemePrice and getItemPriceBase, with store numbers read from the "branchNo" and "dBranchNo"
 * keys of the query dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 采购单相关的IP或Web相关的逻辑
    /// </summary>
    /// <remarks>
    /// 此类主要用于处理Web相关的逻辑，比如DataSet的使用、Web中的事务机制等
    /// 注1：
    /// 命名规则：
    /// 如果对应一个业务的一个包（如：IP销货单）中有多个相关的完成业务逻辑的服务类，则采用<xxAppService>的方式
    /// </remarks>
    public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        #region 构造函数及属性（变量）声明

        /// <summary>
        /// 采购单参数服务接口
        /// </summary>
        private IAPSetting _apSetSrv;

        /// <summary>
        /// 单据服务接口
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// 构造函数
        /// </summary>
        public APAppService()
            : base(new APValidator())
        {
            // Each instance builds its own settings and sheet-number services; the
            // approval-setting properties further down read through _apSetSrv on every access and
            // cache nothing.
            _apSetSrv = new APSetting();
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 单单校验接口
        /// </summary>
        protected virtual IAPValidator Validator
        {
            // Exposes the validator held by the base class as IAPValidator; the cast throws
            // InvalidCastException if SheetValidator does not implement that interface, and yields
            // null if it is null.
            get { return (IAPValidator)this.SheetValidator; }
        }

        /// <summary>
        /// 处理新增单据生成后需要返回的主档DTO对象
        /// </summary>
        /// <param name="mstDTO">主档DTO对象</param>
        /// <param name="master">主档实体对象</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">操作员所在的门店编号</param>
        /// <param name="branchName">操作员所在的门店名称</param>
        protected override void DealNewReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Copies back what the save produced for a new sheet (sheet number, timestamp, amount,
            // print count) together with the operator passed in; branchNo and branchName are not
            // written to the DTO.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 处理修改单据生成后需要返回的主档DTO对象
        /// </summary>
        /// <param name="mstDTO">主档DTO对象</param>
        /// <param name="master">主档实体对象</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">操作员所在的门店编号</param>
        /// <param name="branchName">操作员所在的门店名称</param>
        protected override void DealUpdateReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // After an update only the modifier name and the new timestamp are refreshed; every
            // other DTO field keeps the value the caller sent.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 处理审核单据生成后需要返回的主档DTO对象
        /// </summary>
        /// <param name="mstDTO">主档DTO对象</param>
        /// <param name="master">主档实体对象</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">操作员所在的门店编号</param>
        /// <param name="branchName">操作员所在的门店名称</param>
        protected override void DealApproveReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Records operId as confirm_man, while the display name goes to confirm_manName, so
            // the DTO carries both the code and the name of the approver.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            // The other approval date is copied only when other_appr_flag is "1"; for any other
            // value, including null, the DTO keeps whatever other_appr_date it already had.
            if (master.other_appr_flag == "1")
            {
                mstDTO.other_appr_date = master.other_appr_date;
            }

            mstDTO.confirm_manName = operName;

            mstDTO.time_stamp = master.time_stamp;
            // isApproved is set to true without checking any state on master.
            mstDTO.isApproved = true;
        }

        //处理经办区域总部审核单据生成后需要返回的主档DTO对象
        private void DealAgreeReturnMasterDTO(APMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName)
        {
            // Copies both approval levels (the other_appr_* and area_appr_* fields) plus the
            // timestamp, so the returned DTO shows the current state of both levels whichever one
            // was just recorded.
            mstDTO.other_appr_flag = master.other_appr_flag;
            mstDTO.other_appr_date = master.other_appr_date;
            mstDTO.other_appr_man = master.other_appr_man;
            mstDTO.area_appr_flag = master.area_appr_flag;
            mstDTO.area_appr_date = master.area_appr_date;
            mstDTO.area_appr_man = master.area_appr_man;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// Returns true without reading its arguments and leaves error unchanged.
        /// </summary>
        private bool AfterAgree(t_im_sheet_master master, string operId, APMasterDTO mstDTO, ref string error)
        {
            return true;
        }

        //经办区域审核需要更新的字段
        protected List<Expression<Func<t_im_sheet_master, object>>> CreateAgreeOrDisAgreeAreaApproveProperties()
        {
            // The three expressions name the area-approval columns (flag, approver, date) of
            // t_im_sheet_master; each call builds a fresh list, so a caller that adds to it does
            // not affect later calls.
            var propertyList = new List<Expression<Func<t_im_sheet_master, object>>>()
            {
                e=>e.area_appr_flag,
                e => e.area_appr_man,
                e=>e.area_appr_date
            };

            return propertyList;
        }

        //经办总部审核需要更新的字段
        protected List<Expression<Func<t_im_sheet_master, object>>> CreateAgreeOrDisAgreeHQApproveProperties()
        {
            // Same shape as the area list but naming the other_appr_* columns, so a property list
            // built here covers only that level's three columns and none of the area ones.
            var propertyList = new List<Expression<Func<t_im_sheet_master, object>>>()
            {
                e => e.other_appr_flag,
                e => e.other_appr_man,
                e => e.other_appr_date
            };

            return propertyList;
        }
        #endregion 构造函数及属性（变量）声明

        #region 方法 - BaseFSBusinessAppService

        /// <summary>
        /// 获取主档DTO对象
        /// </summary>
        /// <param name="master">主档实体对象</param>
        /// <returns>主档DTO对象</returns>
        protected override APMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            // master is not read; the returned DTO holds only its default values.
            return new APMasterDTO();
        }

        /// <summary>
        /// 获取表身Sql字符串
        /// </summary>
        /// <param name="dicParams">参数字典数据</param>
        /// <param name="sheetNo">单据编号</param>
        /// <param name="branchNo">门店编号</param>
        /// <param name="orderBy">排序语句</param>
        /// <returns>表身Sql字符串</returns>
        protected override string GetDetailsSqlString(Dictionary<string, object> dicParams, string sheetNo, string branchNo, string orderBy)
        {
            // tax_amt treats valid_price as tax-inclusive and extracts the tax as price × qty ×
            // tax / (1 + tax), e.g. 113 × 1 × 0.13 / 1.13 = 13. avg_rate is (sale_price × real_qty
            // − sub_amt) divided by sale_price × real_qty, all from the stored detail row, with a
            // zero or null divisor replaced by 1; e.g. 200 × 2 = 400 and sub_amt 300 give 0.25.
            // my_stock and other_stock sum stock over every store whose number starts with the
            // sheet's branch_no or d_branch_no (LIKE prefix + '%'), and are NULL when no stock row
            // matches.
            StringBuilder sql = new StringBuilder();

            // Yields one row per pair of detail row and barcode-quantity row: the LEFT JOIN on
            // sheet_no and item_no repeats a detail row for each barcode recorded for its item,
            // and a detail row with no barcode rows still appears once with real_qty 0.00 and
            // sub_amt 0. The sheet is chosen by the @sheetNo parameter in the INNER JOIN, so a
            // value must be bound under that name; the method's sheetNo argument is not put into
            // the text. sub_amt is barcode quantity × valid_price rounded to 4 places, e.g. 3 ×
            // 12.5 = 37.5000. cost_price comes from t_im_branch_stock for the exact
            // master.branch_no.
            sql.Append(@"
                SELECT detail.flow_id,
		                master.branch_no,
		                master.d_branch_no,
		                RTRIM(detail.item_no) as item_no,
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
		                detail.row_id,
		                detail.sheet_no,
		                detail.memo,
		                detail.sale_price,
		                round(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00),4) AS sub_amt,	
		                detail.tax,
		                detail.valid_price AS price,
		                detail.real_qty AS po_real_qty,
		                detail.valid_price AS po_price,
                        (SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS my_stock,
		                (SELECT SUM(stock_qty) FROM t_im_barcode_stock stock WHERE stock.branch_no LIKE master.d_branch_no + '%' AND stock.item_barcode = barcode.item_barcode) AS other_stock,
		                bd.product_area,
		                brand.item_brandname,
		                bd.item_clsno,
		                cls.item_clsname,
		                bd.main_supcust,
		                barcode.item_barcode,
		                color.color_id,
		                color.color_name,
		                size.size_id,
		                size.size_name,
		                bd.lining_no,
		                isnull(lining.lining_name,'') lining_name,
		                bd.fabric_no,
		                isnull(fabric.fabric_name,'') fabric_name,
		                bd.item_picture,
		                stock.avg_cost AS cost_price,
		                0.00 as large_qty,
		                round(detail.sale_price * isnull(barcodeQty.qty,0.00),4) AS sale_total,
		                round(ISNULL(detail.valid_price,0.00) * ISNULL(barcodeQty.qty,0.00) * detail.tax / (1+ detail.tax),4) AS tax_amt,
		                round((detail.sale_price * detail.real_qty - detail.sub_amt) / (CASE WHEN ISNULL(detail.sale_price * detail.real_qty,0.00) = 0.00 THEN 1 ELSE ISNULL(detail.sale_price * detail.real_qty,0.00) end ),4) AS avg_rate,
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
                LEFT JOIN t_im_branch_stock stock ON master.branch_no = stock.branch_no AND detail.item_no = stock.item_no
                LEFT JOIN t_bd_item_cls cls ON bd.item_clsno = cls.item_clsno
                LEFT JOIN t_bd_item_brand brand ON bd.item_brand = brand.item_brand
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON BD.pro_code1 = S1.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON BD.pro_code2 = S2.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON BD.pro_code3 = S3.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON BD.pro_code4 = S4.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON BD.pro_code5 = S5.code_id
                LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON BD.pro_code6 = S6.code_id

			");

            // A null or empty orderBy falls back to row order. The default begins with a space and
            // the query text ends in whitespace, so either form joins cleanly to the last JOIN
            // clause.
            if (string.IsNullOrEmpty(orderBy))
            {
                orderBy = " order by detail.row_id asc";
            }

            // orderBy is appended verbatim, so whatever string the caller passes, such as the one
            // CreateDetailDTOOrderBy builds, becomes part of the SQL text.
            sql.Append(orderBy);

            return sql.ToString();
        }

        /// <summary>
        /// 创建表身数据的OrderBy语句
        /// </summary>
        /// <param name="order">排序列名</param>
        /// <param name="asc">是否升序</param>
        /// <returns>OrderBy语句</returns>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string orderSql = string.Empty;
            string column = string.Empty;
            // A null or empty key becomes "row_id", so the default sort is by detail.row_id and
            // the column below is always set.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                // Known keys map to a table-qualified column of the detail query built by
                // GetDetailsSqlString; "size_group" shares the row_id mapping.
                switch (order)
                {
                    case "row_id":
                    case "size_group":
                        {
                            column = "detail.row_id";
                        }
                        break;
                    case "flow_id":
                        {
                            column = "detail.flow_id";
                        }
                        break;
                    case "sheet_no":
                        {
                            column = "detail.sheet_no";
                        }
                        break;
                    case "item_no":
                        {
                            column = "detail.item_no";
                        }
                        break;
                    case "item_barcode":
                        {
                            column = "barcode.item_barcode";
                        }
                        break;
                    case "item_clsname":
                        {
                            column = "cls.item_clsname";
                        }
                        break;
                    case "item_brandname":
                        {
                            column = "brand.item_brandname";
                        }
                        break;
                    case "color_id":
                        {
                            column = "barcode.color_id";
                        }
                        break;
                    case "size_id":
                        {
                            column = "barcode.size_id";
                        }
                        break;
                    default:
                        // Any other key is wrapped in square brackets with each "]" doubled, so it
                        // is read as one quoted identifier: "memo" becomes "[memo]" and "a]b"
                        // becomes "[a]]b]".
                        column = "[" + order.Replace("]", "]]") + "]";
                        break;
                }
            }

            // For example ("item_no", false) gives "order by detail.item_no desc". There is no
            // leading space, which GetDetailsSqlString's text tolerates because it ends in
            // whitespace.
            orderSql = string.Format("order by {0} {1}", column, asc ? "asc" : "desc");

            return orderSql;
        }
        #endregion 方法 - BaseFSBusinessAppService

        #region 方法 - BaseBusinessAppService
        /// <summary>
        /// 取得商品相关的价格信息（成本价、正常售价）
        /// </summary>
        /// <param name="obj">商品信息</param>
        /// <param name="loginBranchNo">当前门店</param>
        /// <param name="queryParams">其他查询条件（比如：单据门店）</param>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // queryParams must not be null because ContainsKey is called on it; a missing key
            // yields an empty store number rather than an exception.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            // GetSchemePrice receives the "branchNo" value first and the "dBranchNo" value second,
            // and gets loginBranchNo as passed in, before the fallback below can fill it.
            var retLstP = GetSchemePrice(new List<string>() { obj.item_no }, branchNo, dBranchNo, loginBranchNo);
            if (string.IsNullOrEmpty(loginBranchNo))
            {
                // Because this runs after the scheme-price lookup, the "CurrentLoginBranchNo"
                // fallback affects only the getItemPriceBase call.
                loginBranchNo = (queryParams.ContainsKey("CurrentLoginBranchNo") ? Convert.ToString(queryParams["CurrentLoginBranchNo"]) : "");
            }
            List<PriceDTO> priceLst = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "0");

            //取得商品的成本价
            if (priceLst.Any())
            {
                // Only the first row of each lookup is used; an empty result leaves obj.price or
                // obj.sale_price as it was.
                obj.price = priceLst.First().price;
            }

            //取得商品的正常售价
            if (retLstP.Any())
            {
                // Here price comes from getItemPriceBase with "0" and sale_price from the scheme
                // lookup, the reverse of the pairing used in the CompletePriceInfo overloads.
                obj.sale_price = retLstP.First().price;
            }
        }

        /// <summary>
        /// 取得商品的库存数量
        /// </summary>
        /// <param name="obj">商品信息</param>
        /// <param name="loginBranchNo">当前门店</param>
        /// <param name="queryParams">其他查询条件（比如：单据门店）</param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var myBranch = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";

            // other_stock is read for the "branchNo" store and stock_qty for the "dBranchNo"
            // store; a missing key passes an empty store number to getBranchStockQty.
            obj.other_stock = getBranchStockQty(obj.item_no, myBranch);

            obj.stock_qty = getBranchStockQty(obj.item_no, dBranchNo);
        }
        #endregion 方法 - BaseBusinessAppService

        #region 方法 - BaseSheetAppService

        /// <summary>
        /// Builds the single summary row shown under the detail list, where each null quantity or
        /// amount counts as 0; e.g. real_qty values 2, null and 3 sum to 5. A null or empty list
        /// still yields exactly one row labelled "合计" with every other field at its default, so the
        /// footer always has one row.
        /// </summary>
        public override List<APDetailDTO> GetFooterDTO(List<APDetailDTO> details)
        {
            List<APDetailDTO> footDetail = new List<APDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sumLrgQty = 0;
                decimal sumRealQty = 0;
                decimal sumSubAmt = 0;
                decimal sumSaleAmt = 0;
                decimal sumTaxAmt = 0;

                foreach (var detail in details)
                {
                    sumLrgQty += detail.large_qty.GetValueOrDefault();
                    sumRealQty += detail.real_qty.GetValueOrDefault();
                    sumSubAmt += detail.sub_amt.GetValueOrDefault();
                    sumSaleAmt += detail.sale_total.GetValueOrDefault();
                    sumTaxAmt += detail.tax_amt.GetValueOrDefault();
                }

                var sumItem = new APDetailDTO()
                {
                    item_no = "合计",
                    large_qty = sumLrgQty,
                    real_qty = sumRealQty,
                    sub_amt = sumSubAmt,
                    sale_total = sumSaleAmt,
                    tax_amt = sumTaxAmt
                };
                footDetail.Add(sumItem);
            }
            // footDetail is empty only when details was null or empty, since the branch above adds
            // a row in every other case.
            if (footDetail.Count == 0)
            {
                APDetailDTO emptyTotal = new APDetailDTO();
                emptyTotal.item_no = "合计";
                footDetail.Add(emptyTotal);
            }
            return footDetail;
        }

        /// <summary>
        /// 创建商品明细数据库查询时的WHERE条件
        /// </summary>
        /// <param name="dicQueryParams">参数（其他条件：status：商品的状态；exceptItems：排除商品编号集合）</param>
        /// <returns>WHERE条件列表</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Item entry, scanning, item selection and import all call CreateBaseWhereExpr, so a
            // condition added there applies to all four paths.
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 完善商品价格信息
        /// </summary>
        /// <param name="item">商品信息</param>
        /// <param name="stockNo">指定门店</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前门店</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // The local names are swapped relative to the keys (branchNo holds the "dBranchNo"
            // value and vice versa), so GetSchemePrice receives the "branchNo" value first and
            // "dBranchNo" second, the same order as UpdatePriceInfoForReferenceInfo.
            var branchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = GetSchemePrice(new List<string>() { item.item_no }, dBranchNo, branchNo, curBranchNo);

            // The sale price is looked up for the store passed as stockNo, not for either key of
            // queryParams; an empty lookup leaves the item's existing value.
            var salePriceLst = getItemPriceBase(new List<string>() { item.item_no }, stockNo, "2");

            //取得商品的成本价（含税）
            if (priceLst.Any())
            {
                item.price = priceLst.First().price;
            }

            //取得商品的销售价格
            if (salePriceLst.Any())
            {
                item.sale_price = salePriceLst.First().price;
            }
        }

        /// <summary>
        /// 创建条码录入以及明细修改时商品档案的查询公式
        /// </summary>
        /// <param name="dicQueryParams">参数列表</param>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 创建选择商品参照时的查询条件
        /// </summary>
        /// <param name="dicQueryParams">查询参数</param>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 取得商品相关的价格信息（成本价、正常售价）
        /// </summary>
        /// <param name="items">商品信息</param>
        /// <param name="stockNo">指定门店</param>
        /// <param name="queryParams">其他查询条件（比如：单据门店）</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前门店</param>
        public override void CompletePriceInfo(List<APDetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Each price source is queried once for the whole list, and each item is then matched
            // by item_no; if the list holds the same item_no twice, both rows get the same prices.
            var paramItems = items.Select(p => p.item_no).ToList();

            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            // This overload sends the "dBranchNo" value first and the "branchNo" value second to
            // GetSchemePrice.
            var priceLst = GetSchemePrice(paramItems, dBranchNo, branchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(paramItems, stockNo, "2");
            // An item with no row in a price list keeps its old price, as in the single-item paths.
            items.ForEach(p =>
            {
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null)
                {
                    p.price = schemePrice.price;
                }
                var salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }
            });
        }

        /// <summary>
        /// 完善商品价格信息
        /// </summary>
        /// <param name="items">商品信息</param>
        /// <param name="stockNo">指定门店</param>
        /// <param name="queryParams">查询参数</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前门店</param>
        public override void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // Same flow as the APDetailDTO overload; with the swapped local names on the next
            // lines, GetSchemePrice again receives the "dBranchNo" value first.
            var paramItems = items.Select(p => p.item_no).ToList();

            var branchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var priceLst = GetSchemePrice(paramItems, branchNo, dBranchNo, curBranchNo);
            var salePriceLst = getItemPriceBase(paramItems, stockNo, "2");

            items.ForEach(p =>
            {
                // FirstOrDefault scans the whole price list for every item, so the work grows with
                // items × price rows; if a list repeats an item_no, the first matching row wins.
                var schemePrice = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (schemePrice != null)
                {
                    p.price = schemePrice.price;
                }
                var salePrice = salePriceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (salePrice != null)
                {
                    p.sale_price = salePrice.price;
                }
            });
        }

        /// <summary>
        /// 创建导入数据时取得商品的查询条件
        /// </summary>
        /// <param name="dicQueryParams">参数列表</param>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 取得搜索商品的查询条件
        /// </summary>
        /// <param name="dicQueryParams"></param>
        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The list is returned empty, so the lookups that use it add no purchase-specific
            // condition of their own.
            var paramList = new List<Expression<Func<InnerItemInfo, bool>>>();
            return paramList;
        }
        #endregion 方法 - BaseSheetAppService

        #region 新增属性
        /// <summary>
        /// 采购审核是否为两级审核
        /// </summary>
        public bool TransApprArea
        {
            // Each of these properties calls the settings service on every read; nothing is cached
            // in this class.
            get { return _apSetSrv.TransApprArea(); }
        }
        /// <summary>
        /// 采购审核是否为两级审核
        /// </summary>
        public bool TransApprHQ
        {
            get { return _apSetSrv.TransApprHQ(); }
        }

        /// <summary>
        /// 经办区域只审核本区域的采购单
        /// </summary>
        public bool OnlyShowAreaBranch
        {
            get { return _apSetSrv.OnlyShowAreaBranch(); }
        }
        #endregion

        /// <summary>
        /// 选择商品后处理函数
        /// </summary>
        /// <param name="items">商品集合</param>
        /// <returns>经过处理后的商品信息</returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            //只允许未淘汰、未停购且管理库存的商品进行采购
            var autoConvertItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.item_stock == "1" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            // autoConvertItems keeps, in input order, only items whose item_stock is "1" and whose
            // sale_flag is neither "2" nor "3". Items dropped here are removed without a message,
            // unlike CheckItemIsValid, which reports one.
            return autoConvertItems;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure sets msg and returns false.
        /// status must be "1"; then item_stock or combine_sta must be "1"; then sale_flag must not
        /// be "3" (stopped) or "2" (discontinued). For example, status "1", item_stock "0",
        /// combine_sta "1" and sale_flag "3" pass the first two checks and fail the third. msg is
        /// left untouched when the item passes.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "3")
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies product fields into an item DTO: purchase_spec and purchase_tax become spec and
        /// tax, and avg_cost becomes cost_price. No barcode, color or size is set here.
        /// </summary>
        protected override APItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var entity = new APItemDTO()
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
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                stock_qty = item.stock_qty
            };

            return entity;
        }

        /// <summary>
        /// Returns one DTO per InnerItemInfo row sharing item's item_no, taking product fields from
        /// item and the barcode, color and size from each row. With no rows, or none that match, it
        /// defers to the single-argument Convert2ItemDTO2 overload.
        /// </summary>
        protected override List<APItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            if (items == null || items.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }

            var hasItems = items.Where(m => m.item_no == item.item_no).ToList();
            if (hasItems == null || hasItems.Count <= 0)
            {
                return Convert2ItemDTO2(item);
            }

            var retList = new List<APItemDTO>();

            // Rows in items for other item_no values are ignored, and the output follows the order
            // of the matching rows.
            hasItems.ForEach(
                (p) =>
                {
                    var entity = new APItemDTO()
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
                        price = item.price,
                        cost_price = item.avg_cost,
                        sale_price = item.sale_price,
                        product_area = item.product_area,
                        stock_qty = item.stock_qty,
                        item_barcode = p.item_barcode,
                        color_id = p.color_id,
                        color_name = p.color_name,
                        size_id = p.size_id,
                        size_name = p.size_name,
                        item_picture = item.item_picture,
                        item_brandname = item.item_brandname,
                        item_clsname = item.item_clsname,
                        lining_no = item.lining_no,
                        lining_name = item.lining_name,
                        fabric_no = item.fabric_no,
                        fabric_name = item.fabric_name
                    };

                    retList.Add(entity);
                });

            return retList;
        }

        /// <summary>
        /// Starts a new detail line for the item with all quantities and amounts at 0 and an empty
        /// memo; price, sale_price and cost_price are copied as item holds them at the time of the
        /// call.
        /// </summary>
        protected override APDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item)
        {
            var detail = new APDetailDTO()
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
                large_qty = 0,
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                item_picture = item.item_picture
            };
            return detail;
        }

        /// <summary>
        /// Barcode variant: item_barcode comes from the argument, but color and size are taken from
        /// item rather than looked up from the barcode. large_qty and stock_type are not set and
        /// keep the DTO defaults.
        /// </summary>
        protected override APDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string itemBarcode)
        {
            var detail = new APDetailDTO()
            {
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
                real_qty = 0,
                sale_price = item.sale_price,
                price = item.price,
                cost_price = item.avg_cost,
                sub_amt = 0,
                sale_total = 0,
                tax_amt = 0,
                memo = "",

                product_area = item.product_area,
                item_barcode = itemBarcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name

            };
            return detail;
        }

        /// <summary>
        /// Rewrites each row of the barcode detail table: real_qty takes the row's qty, and sub_amt
        /// becomes qty × valid_price, e.g. qty 3 and valid_price 12.5 give 37.5. Values go through
        /// SIConverter.TryDec with 0 passed as the fallback for qty and valid_price. Each named
        /// column must exist in bdTable, or the DataRow indexer throws ArgumentException.
        /// </summary>
        protected override void RefreshBarcodeDetailTable(System.Data.DataTable bdTable)
        {
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                DataRow row = bdTable.Rows[i];

                decimal po_real_qty = SIConverter.TryDec(row["real_qty"], 1);
                decimal qty = SIConverter.TryDec(row["qty"], 0);

                decimal subAmt = SIConverter.TryDec(row["sub_amt"], 0);
                decimal tax = SIConverter.TryDec(row["tax"], 0.00M);
                decimal validPrice = SIConverter.TryDec(row["valid_price"], 0);

                // real_qty is overwritten after it has been read, so once this loop runs the row's
                // previous real_qty value is gone.
                row["real_qty"] = qty;
                row["sub_amt"] = qty * validPrice;
            }
        }

        /// <summary>
        /// A detail counts as changed when item_no, valid_price, real_qty or memo differ. A
        /// difference only in sub_amt does not count, although CreateUpdateDetail copies sub_amt.
        /// </summary>
        protected override bool CheckSheetDetailChange(t_im_sheet_detail originModel, t_im_sheet_detail model)
        {
            bool isChange = 
                    originModel.item_no != model.item_no 
                || originModel.valid_price != model.valid_price
                || originModel.real_qty != model.real_qty
                || originModel.memo != model.memo;
            return isChange;
        }

        /// <summary>
        /// Writes the edited fields onto originModel and returns that same instance, so the
        /// caller's original entity is modified while its other columns are kept.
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
