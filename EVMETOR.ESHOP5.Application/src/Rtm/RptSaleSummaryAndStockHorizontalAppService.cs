/*
 * Builds the two-row header for a horizontal sales-and-stock report with one column per size.
 * Sizes come from barcodes that have rows in t_rm_daysum, ordered by sort_no and then size_id; a
 * missing sort number counts as 0 and a missing name becomes 未定义. The same size list is walked
 * twice, once for sale columns (bc_) and once for stock columns (dc_), and both walks share one
 * running counter. The two group counts then set the spans and widths of fixed columns 9 and 10.
 * QueryDayRange returns the setting read once in the constructor.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售进销存（金额）水平表
    /// </summary>
    public partial class RptSaleSummaryAndStockHorizontalAppService : BaseGridAppService
    {
        /// <summary>
        /// Read once per instance from the system settings; the getter returns it unchanged.
        /// </summary>
        private int _queryDayRange;
        public RptSaleSummaryAndStockHorizontalAppService()
        {
            _queryDayRange = SysSettingSrv.ReportQueryDayRange();
        }

        /// <summary>
        /// 报表查询时间约束
        /// </summary>
        public int QueryDayRange
        {
            get
            {
                return _queryDayRange;
            }
        }

        #region 动态列头

        /// <summary>
        /// 获取横向报表表头【当前进、销、存格式】
        /// </summary>
        /// <param name="CurrentOperId"></param>
        /// <returns></returns>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns(string CurrentOperId)
        {
            var fixedColumns = GetFixedColumns(CurrentOperId);
            // No operator or branch filter is applied here: every size of any barcode that has
            // rows in t_rm_daysum is listed.
            var queryAllColumnsSql = @"SELECT distinct barcode.size_id,isnull(size.size_name,'未定义') size_name,isnull(sort_no,0) sort_no
										FROM dbo.t_bd_item_barcode barcode
										left join t_bd_size_code size on barcode.size_id = size.size_id
										WHERE exists ( SELECT * FROM t_rm_daysum where barcode.item_barcode = t_rm_daysum.item_barcode )
										order by isnull(sort_no,0),barcode.size_id";

            // horizontalParams is the second header row, holding the sale columns followed by the
            // stock columns. saleColumns and stockColumns hold the same objects and are used only
            // to count each group.
            var horizontalParams = new List<t_sys_grid_column_setting>();
            var saleColumns = new List<t_sys_grid_column_setting>();
            var stockColumns = new List<t_sys_grid_column_setting>();
            var saleTab = Repository.Database.SqlQueryForDatatable(queryAllColumnsSql, CommandType.Text);
            // A config value of exactly 1 picks the formatter that shows zero quantities as blank.
            // It applies to both groups and to the placeholders.
            var isZeroShowEmpty = ConfigManager.GetDBConfig<int>("RptQty_IsZero_ShowEmpty", 0) == 1;
            if (saleTab.Rows.Count > 0)
            {
                var fixedColumnFields = fixedColumns.Select(c => c.field).ToList();
                // The counter starts at 9 and keeps running into the stock loop. With three sizes,
                // the sale fields are bc_9 to bc_11 and the stock fields are dc_12 to dc_14.
                var colorder = 9;
                foreach (DataRow row in saleTab.Select())
                {
                    //表头子码名称
                    var Size_name = row["size_name"].ToString().Trim();
                    //列ID
                    var f_name_sale = "bc_";
                    // A size whose trimmed, lower-cased name equals a fixed column field gets no
                    // column. Both loops apply the same test, so the sale and stock groups always
                    // end up with equal counts.
                    if (fixedColumnFields.IndexOf(Size_name.ToLower()) == -1)
                    {
                        var paranRow = new t_sys_grid_column_setting
                        {
                            flag = t_sys_grid_column_setting.flag_value_RptSaleSummaryAndStockHorizontal,
                            field = f_name_sale + colorder,
                            title = Size_name,
                            width = 50,
                            align = "center",
                            halign = "center",
                            formatter = isZeroShowEmpty ? "qtyiszeroshowempty" : "qty",
                            editable = "0",
                            editor = "",
                            sortable = "0",
                            hidden = "0",
                            checkbox = "0",
                            isPrint = "1",
                            styler = "",
                            orderIndex = colorder,
                            operId = "sale"
                        };
                        colorder++;
                        saleColumns.Add(paranRow);
                        horizontalParams.Add(paranRow);
                    }
                }
                // The second pass walks the same rows in the same order, so each size sits at the
                // same position in the stock group as in the sale group.
                foreach (DataRow row in saleTab.Select())
                {
                    //表头子码名称
                    var Size_name = row["size_name"].ToString().Trim();
                    //列ID
                    var f_name_stock = "dc_";
                    if (fixedColumnFields.IndexOf(Size_name.ToLower()) == -1)
                    {
                        var paranRow = new t_sys_grid_column_setting
                        {
                            flag = t_sys_grid_column_setting.flag_value_RptSaleSummaryAndStockHorizontal,
                            field = f_name_stock + colorder,
                            title = Size_name,
                            width = 50,
                            align = "center",
                            halign = "center",
                            formatter = isZeroShowEmpty ? "qtyiszeroshowempty" : "qty",
                            editable = "0",
                            editor = "",
                            sortable = "0",
                            hidden = "0",
                            checkbox = "0",
                            isPrint = "1",
                            styler = "",
                            orderIndex = colorder,
                            operId = "stock"
                        };
                        colorder++;
                        horizontalParams.Add(paranRow);
                        stockColumns.Add(paranRow);
                    }
                }
            }
            else
            {
                //当时间段没有销售任何子码
                var colorder = 10;
                horizontalParams.Add(new t_sys_grid_column_setting
                {
                    flag = t_sys_grid_column_setting.flag_value_RptSaleSummaryAndStockHorizontal,
                    field = "bc_" + colorder,
                    title = "无销售子码",
                    width = 50,
                    align = "center",
                    halign = "center",
                    formatter = isZeroShowEmpty ? "qtyiszeroshowempty" : "qty",
                    editable = "0",
                    editor = "",
                    sortable = "0",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = colorder,
                    operId = "sale"
                });
                // horizontalParams was empty before the Add above, so index 0 is the sale
                // placeholder and index 1 will be the stock placeholder.
                saleColumns.Add(horizontalParams[0]);
                colorder++;
                horizontalParams.Add(new t_sys_grid_column_setting
                {
                    flag = t_sys_grid_column_setting.flag_value_RptSaleSummaryAndStockHorizontal,
                    field = "dc_" + colorder,
                    title = "无销售子码",
                    width = 50,
                    align = "center",
                    halign = "center",
                    formatter = isZeroShowEmpty ? "qtyiszeroshowempty" : "qty",
                    editable = "0",
                    editor = "",
                    sortable = "0",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = colorder,
                    operId = "stock"
                });
                stockColumns.Add(horizontalParams[1]);
            }

            // fixedColumns must hold at least eleven entries. Items 9 and 10 span the sale and
            // stock groups: three sizes give colspan 3 and width 150 for each.
            fixedColumns[9].colspan = saleColumns.Count;
            fixedColumns[9].width = saleColumns.Count * 50;
            fixedColumns[10].colspan = stockColumns.Count;
            fixedColumns[10].width = stockColumns.Count * 50;
            // The first array is the top header row and the second is the size row under it.
            var headerColumns = new List<t_sys_grid_column_setting[]>();
            headerColumns.Add(fixedColumns.ToArray());
            headerColumns.Add(horizontalParams.ToArray());
            return headerColumns;
        }
        #endregion
    }
}
