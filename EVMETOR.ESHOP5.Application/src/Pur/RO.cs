/*
 * Holds the data shapes and grid-column setup for the RO sheet screens. Two comparers match detail
 * rows by flow_id. Several DTOs carry detail, item, master, search and licence-check data, and
 * their decimal and date fields go through custom Json.NET converters. ROGridColumnCtrl runs the
 * base rights handling, may then add a produce_date column based on settings, and then adds price
 * and amount columns that depend on the operator's price rights. The three IGridColumnSpec classes
 * each append a fixed set of columns to a BaseSelectSheetNo grid; they keep no state and only add
 * to the list they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Transactions;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain;
using System.Data.Entity.Core.Objects;
using System.Data.SqlClient;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Treats two RO detail rows as equal when their flow_id values match. LINQ set operations
    /// given this comparer therefore collapse rows that share a flow_id.
    /// </summary>
    public class RODetailsDTOComparer : IEqualityComparer<RODetailDTO>
    {
        public bool Equals(RODetailDTO x, RODetailDTO y)
        {
            // Only flow_id is compared and every other field is ignored. Both arguments are
            // dereferenced, so passing a null x or y throws NullReferenceException.
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(RODetailDTO obj)
        {
            // The hash comes from the row's ToString() text, not from flow_id. Hash-based
            // collections group rows by that text first and only call Equals within a group.
            return obj.ToString().GetHashCode();
        }
    }
    /// <summary>
    /// Groups three settings for the physical check: the check mode as a string code, a date
    /// threshold packed into an integer as yyMMdd, and a count of retention days. The property
    /// comments give their meanings.
    /// </summary>
    public class SupOutCheckDTO
    { 
        /// <summary>
        /// 是否进行实物校验（0.不做校验 1.按件 2.按最小单位） 
        /// </summary>
        public string check_out_flag { get; set; }
        /// <summary>
        /// 达标效期范围，格式yyMMdd，如180112为18年1月12日即效期小于180112的，视为不达标 
        /// </summary>
        public Int32 check_out_date { get; set; }
        /// <summary>
        /// 进货校验保留效期天数，收货日期 + 进货校验保留效期天数 < 效期，则提示效期在效期“进货校验保留效期”以内 
        /// </summary>
        public Int32 check_out_day { get; set; }

    }

    /// <summary>
    /// Works the same way as RODetailsDTOComparer, but for PI detail rows.
    /// </summary>
    public class PIDetailsDTOComparer : IEqualityComparer<PIDetailDTO>
    {
        public bool Equals(PIDetailDTO x, PIDetailDTO y)
        {
            // Only flow_id decides equality, and a null argument throws because both are
            // dereferenced.
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(PIDetailDTO obj)
        {
            // As with the RO comparer, the hash is taken from ToString() rather than from the
            // compared flow_id.
            return obj.ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Flat row for one item's licence entry, keyed by flow_id, sheet_no and the item numbers. It
    /// is the payload carried in LicenceResponseDTO.row. delete_flag and update_flag are plain
    /// ints, and tradeType is a free string.
    /// </summary>
    public class PIDetailLicenceDTO
    {
        /// <summary>
        /// flow_id is nullable here, so a licence row can exist before it is tied to a detail line.
        /// </summary>
        public decimal? flow_id { get; set; }
        public string sheet_no { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public string item_barcode { get; set; }
        public string item_brandname { get; set; }
        public string licence { get; set; }
        public string licence_type { get; set; }
        public int delete_flag { get; set; }
        public string tradeType { get; set; }
        public int update_flag { get; set; }
    }

    /// <summary>
    /// Result envelope for a licence operation. It holds a success flag, a message, an optional
    /// FocusHelper and the affected row.
    /// </summary>
    public class LicenceResponseDTO
    {
        /// <summary>
        /// A new response starts as a success with an empty message and no focus, so one that
        /// nothing modifies reports success. row is not set here and stays null until a caller
        /// assigns it.
        /// </summary>
        public LicenceResponseDTO()
        {
            success = true;
            message = string.Empty;
            focus = null;
        }
        public bool success { get; set; }
        public string message { get; set; }
        public FocusHelper focus { get; set; }
        public PIDetailLicenceDTO row { get; set; }
    }

    /// <summary>
    /// Detail line for the RO sheet. It extends the base detail with retail price and total,
    /// purchase-order quantities and price, batch dates, location, origin and packing data. Fields
    /// marked with EvmetorDecimalConverter or EvmetorDateTimeYMDConverter are written and read
    /// through those converters when Json.NET serializes the row.
    /// </summary>
    public class RODetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }

        /// <summary>
        /// 发货数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 年度累计进销率
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期至
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }


        /// <summary>
        /// 订购大包装数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_large_qty { get; set; }

        /// <summary>
        /// 实收数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_real_qty { get; set; }

        /// <summary>
        /// 订购单价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_price { get; set; }

        /// <summary>
        /// 订购发货数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? po_send_qty { get; set; }



        /// <summary>
        /// 时效状态
        /// </summary>
        public string stock_type { get; set; }

        /// <summary>
        /// 有效天数
        /// </summary>
        public decimal? valid_days { get; set; }

        /// <summary>
        /// 库位
        /// </summary>
        public string place_no { get; set; }

        /// <summary>
        /// 货位名称
        /// </summary>
        public string place_name { get; set; }

        /// <summary>
        /// 产地
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// These two strings, like stock_type, valid_days, the place fields and package_ratio, have
        /// no JsonConverter attribute and use Json.NET's default handling.
        /// </summary>
        public string item_brandname { get; set; }
        public string item_clsname { get; set; }

        /// <summary>
        /// 件装量
        /// </summary>
        public int? package_ratio { get; set; }
        /// <summary>
        /// 配方进价
        /// </summary>
        public decimal? pf_price { get; set; }

    }

    /// <summary>
    /// 自送货入库业务--表格列设置，支持权限控制
    /// </summary>
    public class ROGridColumnCtrl : BaseGridColumnCtrl
    {
        /// <summary>
        /// Builds the grid columns in three stages whose order matters: first base rights
        /// processing, then the optional produce_date column, then price columns chosen by price
        /// rights. Example: an operator holding only SalePrice ends with the base columns, possibly
        /// produce_date, then sale_price and sale_total.
        /// </summary>
        public override void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // Base handling runs first so that its changes to cols are in place before any column
            // is appended here.
            base.DealColumnsWithOperRights(operId, cols);

            // Setting-driven columns are added before the price columns, so they come earlier in
            // the list.
            dealColumnsWithHiddenParameter(cols);

            // A new service is created on every call and is used only for GetPriceRights below.
            OperGrantService service = new OperGrantService();
            // All five price and amount definitions are built up front, whether or not they are
            // used. Their orderIndex values are 11, 12, 14, 15 and 16.
            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting
            {
                flag = "ROGrid",
                field = "price",
                title = "进价",
                width = 75,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                editable = "",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 11,
                operId = ""
            };

            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting
            {
                flag = "ROGrid",
                field = "sub_amt",
                title = "金额",
                width = 86,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edSubAmtNumber",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 12,
                operId = ""
            };

            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting
            {
                flag = "ROGrid",
                field = "tax_amt",
                title = "税额",
                width = 67,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 14,
                operId = ""
            };

            t_sys_grid_column_setting col4 = new t_sys_grid_column_setting
            {
                flag = "ROGrid",
                field = "sale_price",
                title = "零售价",
                width = 69,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 15,
                operId = ""
            };

            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting
            {
                flag = "ROGrid",
                field = "sale_total",
                title = "零售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "edNumberFormatSpan",
                sortable = "",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = ""
            };

            // The returned rights decide which of the five prebuilt columns are appended. The
            // columns not chosen are discarded.
            List<PriceGrantType> rightList = service.GetPriceRights(operId);
            // All appends every column and then returns, so the separate TaxPrice and SalePrice
            // checks below cannot add the same columns a second time. The appended order is price,
            // sub_amt, sale_price, sale_total, tax_amt, which is not the orderIndex order.
            if (rightList.Contains(PriceGrantType.All))
            {
                cols.Add(col1); cols.Add(col2); cols.Add(col4);
                cols.Add(col5); cols.Add(col3);
                return;
            }
            // TaxPrice and SalePrice are checked independently. An operator holding both gets all
            // five columns with the tax group first; one holding only TaxPrice gets price, sub_amt
            // and tax_amt; one holding neither gets none of them.
            if (rightList.Contains(PriceGrantType.TaxPrice))
            {
                cols.Add(col1); cols.Add(col2); cols.Add(col3);
            }
            if (rightList.Contains(PriceGrantType.SalePrice))
            {
                cols.Add(col4); cols.Add(col5);
            }
        }

        /// <summary>
        /// 处理需要隐藏列。目前处理隐藏列的请加在这里
        /// </summary>
        /// <param name="cols"></param>
        private void dealColumnsWithHiddenParameter(List<t_sys_grid_column_setting> cols)
        {
            // Both services are created per call, and nothing from them is kept on the instance.
            POAppService service = new POAppService();
            SysSettingService svc = new SysSettingService();
            // The column is considered only when SysSettingService.ItemBatch() returns false and
            // POAppService.IgnoreItemBatch is true. If either condition fails, cols is left
            // untouched. Because of &&, IgnoreItemBatch is not read when ItemBatch() returns true.
            if (!svc.ItemBatch() && service.IgnoreItemBatch)
            {
                // The probe instance sets only flag and field, and List.Contains compares with
                // t_sys_grid_column_setting's Equals. Whether an existing produce_date column is
                // detected therefore depends on how that type defines equality. The probe and the
                // added column both use flag PIGrid.
                if (!cols.Contains(new t_sys_grid_column_setting { flag = "PIGrid", field = "produce_date" }))
                {
                    // This column is editable through edProduceDate, is left-aligned with no
                    // formatter, and is printable.
                    t_sys_grid_column_setting col1 = new t_sys_grid_column_setting
                    {
                        flag = "PIGrid",
                        field = "produce_date",
                        title = "生产日期",
                        width = 120,
                        align = "left",
                        halign = "center",
                        formatter = "",
                        editor = "edProduceDate",
                        editable = "1",
                        sortable = "",
                        hidden = "0",
                        checkbox = "",
                        isPrint = "1",
                        styler = "",
                        orderIndex = 15,
                        operId = ""
                    };
                    cols.Add(col1);
                }
            }
        }
    }
    /// <summary>
    /// Item lookup row for RO. It adds to the base item a retail price, a default location and its
    /// name, a packing ratio and class and brand names. These have the same names as fields on
    /// RODetailDTO.
    /// </summary>
    public class ROItemDTO : BaseItemDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 缺省库位
        /// </summary>
        public string place_no { get; set; }

        /// <summary>
        /// 库位名称
        /// </summary>
        public string place_name { get; set; }

        /// <summary>
        /// 件装量
        /// </summary>
        public int? package_ratio { get; set; }

        /// <summary>
        /// 品类名称
        /// </summary>
        public string item_clsname { get; set; }
        public string item_brandname { get; set; }

    }

    /// <summary>
    /// Sheet header for RO, holding supplier, warehouse, payment date, buyer, sale way, voucher,
    /// audit status and supplier class and address. pay_date uses EvmetorDateTimeConverter, not the
    /// YMD converter applied to the detail-line dates.
    /// </summary>
    public class ROMasterDTO : BaseBusinessMasterDTO
    {
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 仓库编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 仓库名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 采购员编号
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 采购员名称
        /// </summary>
        public string order_manName { get; set; }

        /// <summary>
        /// 销售方式
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 销售方式名称
        /// </summary>
        public string sale_way_name { get; set; }

        /// <summary>
        /// 凭证号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 单据审核状态（0-未审核，1-已审核，2-年月已结算）
        /// </summary>
        public string audit_status { get; set; }

        /// <summary>
        /// 供应商分类编号
        /// </summary>
        public string supcust_clsno { get; set; }

        /// <summary>
        /// 供应商地址
        /// </summary>
        public string sup_addr { get; set; }
    }

    //RO--验收入库单据检索用
    public class ROOrderDTO
    {
        public string sheet_no { get; set; }
        /// <summary>
        /// approved is a bool, while audit_status below is a string code. They are separate fields,
        /// and nothing here keeps them consistent with each other.
        /// </summary>
        public bool approved { get; set; }
        public string branch_name { get; set; }
        public string sup_name { get; set; }
        public string sup_no { get; set; }

        /// <summary>
        /// sheet_amt goes through the same decimal converter as the detail amounts.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        /// <summary>
        /// oper_date uses EvmetorDateTimeConverter, like ROMasterDTO.pay_date, rather than the YMD
        /// converter used on RODetailDTO dates.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }

        public string memo { get; set; }

        /// <summary>
        /// 单据状态
        /// </summary>
        public string audit_status { get; set; }
    }

    /// <summary>
    /// Appends eight columns to a BaseSelectSheetNo grid: supplier code and name, sheet amount,
    /// memo, warehouse code and name, and operator code and name, at orderIndex 3 through 10 in
    /// that order. Every one is sortable and printable and has an empty editor.
    /// </summary>
    public class PISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting col0 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "supply_no",
                title = "供应商编码",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            t_sys_grid_column_setting col1 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "supply_name",
                title = "供应商名称",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            // sheet_amt is the only column here that is right-aligned and uses the amount
            // formatter. The other seven are left-aligned with no formatter.
            t_sys_grid_column_setting col2 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "sheet_amt",
                title = "单据金额",
                width = 80,
                align = "right",
                halign = "center",
                formatter = "amount",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 5,
                operId = ""
            };

            t_sys_grid_column_setting col3 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "memo",
                title = "备注",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 6,
                operId = ""
            };

            t_sys_grid_column_setting col4 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "branch_no",
                title = "仓库编码",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 7,
                operId = ""
            };

            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "仓库名称",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 8,
                operId = ""
            };
            t_sys_grid_column_setting col6 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "oper_id",
                title = "操作员编码",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 9,
                operId = ""
            };

            t_sys_grid_column_setting col7 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "oper_name",
                title = "操作员名称",
                width = 80,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 10,
                operId = ""
            };


            // Columns are appended after whatever cols already holds, with nothing removed or
            // checked. Calling Spec twice on the same list therefore yields each of the eight
            // columns twice.
            cols.Add(col0); cols.Add(col1); cols.Add(col2); cols.Add(col3);
            cols.Add(col4); cols.Add(col5); cols.Add(col6); cols.Add(col7);

        }
    }

    /// <summary>
    /// Appends two warehouse columns: branch_name titled as the outgoing warehouse (调出仓库) and
    /// d_branch_name titled as the incoming warehouse (调入仓库), at orderIndex 3 and 4.
    /// </summary>
    public class RODISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "branch_name",
                title = "调出仓库",
                width = 70,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };
            t_sys_grid_column_setting col6 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "d_branch_name",
                title = "调入仓库",
                width = 70,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            // The outgoing-warehouse column goes in before the incoming one, and entries already
            // in cols are kept.
            cols.Add(col5); cols.Add(col6);
        }
    }

    /// <summary>
    /// Appends two columns, supply_name titled 供应商 and memo, at orderIndex 3 and 4. Both are
    /// left-aligned, sortable and printable.
    /// </summary>
    public class ROPISelectSheetNoGridColumnSpec : IGridColumnSpec
    {
        public void Spec(IList<t_sys_grid_column_setting> cols)
        {
            t_sys_grid_column_setting col5 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "supply_name",
                title = "供应商",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 3,
                operId = ""
            };

            t_sys_grid_column_setting col7 = new t_sys_grid_column_setting
            {
                flag = "BaseSelectSheetNo",
                field = "memo",
                title = "备注",
                width = 100,
                align = "left",
                halign = "center",
                formatter = "",
                editor = "",
                sortable = "1",
                hidden = "0",
                checkbox = "",
                isPrint = "1",
                styler = "",
                orderIndex = 4,
                operId = ""
            };

            // Appends supply_name and then memo after the existing entries, the same append-only
            // way as the other two specs.
            cols.Add(col5); cols.Add(col7);
        }
    }
}
