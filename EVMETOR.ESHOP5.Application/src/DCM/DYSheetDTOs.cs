/*
 * Defines the data shapes for an order sheet: stock rows, detail lines, the master header, item
 * lookups and query-list rows, with decimals and dates serialized to JSON through custom
 * converters. A comparer treats two detail lines as the same when their flow_id matches. Two grid
 * column controllers add extra column settings to a caller-supplied list. Which columns they add
 * depends on the operator's price rights, stock rights, system settings and the branch's supplier
 * visibility. The detail grid adds columns whose field names match DYDetailDTO properties, and the
 * query grid adds a column bound to DYOrderDTO.sheet_amt.
 */
using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Web;


namespace EVMETOR.ESHOP5.Application.DCM
{
    #region 定义模型

    /// <summary>
    /// One stock row, keyed by item code or barcode plus size and color, carrying current, target
    /// and orderable quantities; all quantities are nullable, so a missing figure stays null rather
    /// than zero.
    /// </summary>
    public class StockModel
    {
        /// <summary>
        /// -- 商品编码            
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// -- 商品的条码，可以扫描或输入，确认此条码存在后再请求更新一行数据
        /// </summary>
        public string item_barcode { get; set; }

        /// <summary>
        /// -- 尺码
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// -- 颜色
        /// </summary>
        public string color_id { get; set; }

        /// <summary>
        /// -- 当前库存
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// -- 目标库存
        /// </summary>
        public decimal? other_stock_qty { get; set; }

        /// <summary>
        /// -- 可以订货数量
        /// </summary>
        public decimal? dyqty { get; set; }       
    }

    #endregion

    /// <summary>
    /// Stock quantity for one branch and item pair; stock_qty is nullable, so a pair without stock
    /// data keeps null instead of zero.
    /// </summary>
    public class BranchItemStockQty
    {
        public string branch_no { set; get; }
        public string item_no { set; get; }
        public decimal? stock_qty { set; get; }
    }

    /// <summary>
    /// Detail line of the sheet, extending the base detail with retail, purchase and stock figures;
    /// each decimal property goes through EvmetorDecimalConverter when serialized.
    /// </summary>
    public class DYDetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 零售单价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { set; get; }

        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { set; get; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { set; get; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { set; get; }

        /// <summary>
        /// Production and valid dates use EvmetorDateTimeYMDConverter, while the master's
        /// valid_date uses EvmetorDateTimeConverter, so the same field name may serialize
        /// differently in the two DTOs.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { set; get; }

        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { set; get; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_large_qty { set; get; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_real_qty { set; get; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_price { set; get; }

        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_send_qty { set; get; }

        public string stock_type { set; get; }

        public string product_area { set; get; }

        public string branch_no { set; get; }

        public string d_branch_no { set; get; }

        public int? package_ratio { set; get; }

        public string item_brandname { set; get; }

        public string item_clsno { set; get; }

        public string item_clsname { set; get; }

        public string main_supcust { set; get; }

        public string main_supcustname { set; get; }
        /// <summary>
        /// my_stock, other_stock and dyqty are the fields that DYGridColumnCtrl's current-stock,
        /// target-stock and orderable-quantity columns bind to by name.
        /// </summary>
        public decimal? my_stock { set; get; }
        public decimal? other_stock { set; get; }
        public decimal? dyqty { set; get; }
    }
    /// <summary>
    /// Equality comparer for detail lines, usable with LINQ methods such as Distinct to collapse
    /// lines that share a flow_id.
    /// </summary>
    public class DYDetailsDTOComparer : IEqualityComparer<DYDetailDTO>
    {
        public bool Equals(DYDetailDTO x, DYDetailDTO y)
        {
            // Only flow_id is compared, so two lines with different items but the same flow_id
            // count as equal, and two null flow_ids also match; both arguments must be non-null
            // because their members are read directly.
            if (x.flow_id == y.flow_id) return true;
            return false;
        }
        public int GetHashCode(DYDetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }
    /// <summary>
    /// 订烟网格组织
    /// </summary>
    public class DYGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// 根据操作员权限组织列
        /// </summary>
        /// <param name="operId"></param>
        /// <param name="cols"></param>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The base settings run first, so every column added below comes after whatever the
            // base placed in the list.
            base.DealColumnsWithOperRights(operId, cols);
            DYSetting setting = new DYSetting();
            OperGrantService svr = new OperGrantService();
            BranchService branchSvr = new BranchService();
            OperService operSvr = new OperService();
            t_sys_operator oper = operSvr.GetOperator(operId);
            // Operator "1001" is mapped to branch "0000" and its own branch_no is not read; every
            // other operator uses the branch on its operator record.
            string branchNo = operId == "1001" ? "0000" : oper.branch_no;

            //设置价格可视列
            var priceCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "price", title = "单价", width = 75, align = "right", halign = "center", formatter = "price", editor = "span", editable = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 9, operId = "", };
            // The amount column uses an edSubAmtNumber editor, unlike the read-only "span" editor
            // on the unit price column.
            var sumamtCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "sub_amt", title = "金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "edSubAmtNumber", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 10, operId = "", };
            //零售价
            var saleCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "sale_price", title = "零售价", width = 86, align = "right", halign = "center", formatter = "amount", editor = "span", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 11, operId = "", };
            //零售金额
            var saleTotalCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "sale_total", title = "售价金额", width = 86, align = "right", halign = "center", formatter = "amount", editor = "span", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 12, operId = "", };

            //设置库存可视列
            var curStockCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "my_stock", title = "当前库存", width = 79, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 30, operId = "", };
            // The stock columns have an empty editor and bind to my_stock and other_stock on
            // DYDetailDTO.
            var targetStockCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "other_stock", title = "目标库存", width = 79, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 31, operId = "", };

            //增值税税额
            var taxAmtCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "tax_amt", title = "税额", width = 67, align = "right", halign = "center", formatter = "amount", editor = "edNumberFormatSpan", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 18, operId = "", };

            //设置供应商可视列
            var supCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "main_supcust", title = "供应商编码", width = 120, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "1", checkbox = "0", isPrint = "0", styler = "", orderIndex = 29, operId = "", };
            // Both supplier columns are created with hidden "1" and isPrint "0", so adding them
            // makes them available without showing or printing them by default.
            var supNameCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "main_supcustname", title = "供应商名称", width = 180, align = "left", halign = "center", formatter = "", editor = "", sortable = "1", hidden = "1", checkbox = "0", isPrint = "0", styler = "", orderIndex = 30, operId = "", };

            //可订货数量
            var dyqtyCol = new t_sys_grid_column_setting() { flag = "DYGrid", field = "dyqty", title = "可订货数量", width = 79, align = "right", halign = "center", formatter = "qty", editor = "", sortable = "", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 40, operId = "", };
            // The price rights are checked as an else-if chain and only the first match applies.
            // For example, an operator holding both 售价 and 零售价 gets price, tax and amount but no
            // retail columns, while 进价 alone yields all five.
            var priceRigths = svr.GetPriceRights(operId);
            if (priceRigths.Contains(PriceGrantType.进价))
            {
                cols.Add(priceCol);
                cols.Add(taxAmtCol);
                cols.Add(sumamtCol);
                cols.Add(saleCol);//零售单价
                cols.Add(saleTotalCol);//零售金额
            }
            else if (priceRigths.Contains(PriceGrantType.售价))
            {
                cols.Add(priceCol);
                cols.Add(taxAmtCol);
                cols.Add(sumamtCol);
            }
            else if (priceRigths.Contains(PriceGrantType.零售价))
            {
                cols.Add(saleCol);//零售单价
                cols.Add(saleTotalCol);//零售金额
            }
            // Each stock column needs the operator's stock right and its own display setting, so a
            // user with stock rights can still see only one of the two.
            if (svr.HasStockRight(operId) && setting.CurStockDisplay())
            {
                cols.Add(curStockCol);
            }

            if (svr.HasStockRight(operId) && setting.TargetStockDisplay())
            {
                cols.Add(targetStockCol);
            }

            // Branch "0000", which includes operator "1001", always gets the supplier columns; any
            // other branch needs GetIsSupVisible to return exactly "1".
            if (branchNo == "0000" || branchSvr.GetIsSupVisible(branchNo) == "1")
            {
                cols.Add(supCol);
                cols.Add(supNameCol);
            }
            //可订货数量
            if (setting.DYqty())
            {
                // Unlike the price and stock columns, the orderable-quantity column depends only
                // on the setting and not on operator rights.
                cols.Add(dyqtyCol);
            }

        }
    }

    /// <summary>
    /// 订烟单-底部单据
    /// </summary>
    public class DYMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// Nullable flag, so a sheet can report true, false or no value at all.
        /// </summary>
        public bool? isStop { set; get; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { set; get; }
        /// <summary>
        /// 要验货入库的仓库编号
        /// </summary>
        public string branch_no { set; get; }
        /// <summary>
        /// 收货仓库编号
        /// </summary>
        public string d_branch_no { set; get; }
        /// <summary>
        /// 收货仓库名称
        /// </summary>
        public string d_branch_name { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string branch_name { set; get; }
        /// <summary>
        /// 有效日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 订货员
        /// </summary>
        public string order_man { set; get; }
        /// <summary>
        /// 订货员名称
        /// </summary>
        public string order_manName { set; get; }

        /// <summary>
        /// Order and audit states are kept as plain strings, with no conversion applied here.
        /// </summary>
        public string order_status { set; get; }
        public string audit_status { set; get; }
    }

    /// <summary>
    /// Item lookup shape for the sheet, adding retail price, origin, package ratio, category and
    /// main supplier fields to the base item.
    /// </summary>
    public class DYItemDTO : BaseItemDTO
    {
        public decimal? sale_price { set; get; }
        public string product_area { set; get; }

        public int? package_ratio { set; get; }

        public string item_clsno { set; get; }
        public string item_clsname { set; get; }
        public string main_supcust { set; get; }
        public string main_supcustname { set; get; }
        public string sup_name { set; get; }
    }

    /// <summary>
    /// One row of the sheet query list; its sheet_amt is the field that DYQueryGridColumnCtrl's
    /// amount column binds to.
    /// </summary>
    public class DYOrderDTO
    {
        public string sheet_no { set; get; }
        public bool approved { set; get; }
        public string branch_name { set; get; }
        public string d_branch_name { get; set; }
        public string sup_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { set; get; }
        public string oper_name { set; get; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { set; get; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        public string order_status { get; set; }
        public string confirm_manName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { set; get; }
        public string audit_status { set; get; }
    }
    /// <summary>
    /// 订烟单-网格
    /// </summary>
    public class DYQueryGridColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Implements the interface directly with no base call, so the sheet amount column is the
        /// only column this controller can add.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            var sheetAmtCol = new t_sys_grid_column_setting() { flag = "DYQueryGrid", field = "sheet_amt", title = "单据金额", width = 93, align = "right", halign = "center", formatter = "amount", editor = "", sortable = "1", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 4, operId = "", };
            OperGrantService svr = new OperGrantService();
            var priceRigths = svr.GetPriceRights(operId);
            // Either 进价 or 售价 adds the same amount column; an operator with only 零售价, or with no
            // price right, never sees sheet amounts.
            if (priceRigths.Contains(PriceGrantType.进价))
            {
                cols.Add(sheetAmtCol);
            }
            else if (priceRigths.Contains(PriceGrantType.售价))
            {
                cols.Add(sheetAmtCol);
            }
        }
    }
}
