/*
 * Builds the two-row header for a horizontal report with one column per store. It gets the fixed
 * columns for the operator from GetFixedColumns. It then reads the stores that have rows in
 * t_rm_daysum and pass the filter text from GrantByBranch, and turns each one into a 120-wide
 * column with a field named "bc_N". The number of store columns sets the span and width of fixed
 * column 10, so that column sits over the store row. QueryDayRange returns the setting read once
 * in the constructor.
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
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售进销存（金额）水平表(门店排行)
    /// </summary>
    public partial class RptSaleSummaryAndStockBranchHorizontalAppService : BaseGridAppService
    {
        /// <summary>
        /// Read once per instance from the system settings and returned unchanged by QueryDayRange.
        /// </summary>
        private int _queryDayRange;
        public RptSaleSummaryAndStockBranchHorizontalAppService()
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
        /// 获取横向报表表头【门店格式】
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns(Dictionary<string, JToken> conditions)
        {
            // Each condition key is optional. A missing operator, store, trade type or area falls
            // back to an empty string, and a missing area-login flag falls back to false, before
            // all of them go to GrantByBranch.
            var CurrentOperId = conditions.ContainsKey("CurrentOperId") ? conditions["CurrentOperId"].ToString() : "";
            var CurrentBranchNo = conditions.ContainsKey("CurrentBranchNo") ? conditions["CurrentBranchNo"].ToString() : "";
            var CurrentBranchTradeType = conditions.ContainsKey("CurrentBranchTradeType") ? conditions["CurrentBranchTradeType"].ToString() : "";

            var IsAreaLogin = conditions.ContainsKey("IsAreaLogin") ? conditions["IsAreaLogin"].Get(false) : false;
            var CurrentAreaNo = conditions.ContainsKey("CurrentAreaNo") ? conditions["CurrentAreaNo"].ToString() : "";

            var fixedColumns = GetFixedColumns(CurrentOperId);

            // The returned text is placed into the {0} slot after the IN subquery, so it must be
            // empty or a fragment that continues the WHERE clause.
            var queryBranchGrant = GrantByBranch("", "branch_no", conditions, CurrentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo);
            var queryAllColumnsSql = @"SELECT distinct branch_no,branch_name
					                FROM t_bd_branch_info
					                WHERE branch_no IN (
						                SELECT branch_no FROM t_rm_daysum
					                ) {0}
					                order by branch_no";
            queryAllColumnsSql = string.Format(queryAllColumnsSql, queryBranchGrant);

            var branchColumns = new List<t_sys_grid_column_setting>();

            var branchTab = Repository.Database.SqlQueryForDatatable(queryAllColumnsSql, CommandType.Text);
            if (branchTab.Rows.Count > 0)
            {
                // The config value must be exactly 1 to switch store cells to the formatter that
                // shows zero as blank.
                var isZeroShowEmpty = ConfigManager.GetDBConfig<int>("RptQty_IsZero_ShowEmpty", 0) == 1;
                var fixedColumnFields = fixedColumns.Select(c => c.field).ToList();
                // Field numbers start at 10 and rise only for stores that get a column, so three
                // stores give bc_10, bc_11 and bc_12 with no gaps, even when a store in between is
                // skipped.
                var colorder = 10;
                foreach (DataRow row in branchTab.Select())
                {
                    //表头门店信息
                    var branch_name = row["branch_name"].ToString().Trim();
                    //列ID
                    var f_name_branch = "bc_";
                    // A store whose trimmed, lower-cased name equals a fixed column's field gets
                    // no column, so a store title cannot clash with a fixed field.
                    if (fixedColumnFields.IndexOf(branch_name.ToLower()) == -1)
                    {
                        var paranRow = new t_sys_grid_column_setting
                        {
                            flag = t_sys_grid_column_setting.flag_value_RptSaleSummaryAndStockBranchHorizontal,
                            field = f_name_branch + colorder,
                            title = branch_name,
                            width = 120,
                            align = "center",
                            halign = "center",
                            formatter = isZeroShowEmpty ? "strBoldForQtyZeroShowEmpty":"strBold",
                            editable = "0",
                            editor = "",
                            sortable = "0",
                            hidden = "0",
                            checkbox = "0",
                            isPrint = "1",
                            styler = "",
                            orderIndex = colorder,
                            operId = "alias"
                        };
                        colorder++;
                        branchColumns.Add(paranRow);
                    }
                }
            }
            else
            {
                //当时间段类没有任何门店销售
                var colorder = 10;
                branchColumns.Add(new t_sys_grid_column_setting
                {
                    flag = t_sys_grid_column_setting.flag_value_RptSaleSummaryAndStockBranchHorizontal,
                    field = "bc_" + colorder,
                    title = "无销售门店",
                    width = 120,
                    align = "center",
                    halign = "center",
                    formatter = "strBold",
                    editable = "0",
                    editor = "",
                    sortable = "0",
                    hidden = "0",
                    checkbox = "0",
                    isPrint = "1",
                    styler = "",
                    orderIndex = colorder,
                    operId = "alias"
                });
            }

            // fixedColumns must hold at least eleven entries. Item 10 spans every store column:
            // three stores give colspan 3 and width 360.
            fixedColumns[10].colspan = branchColumns.Count;
            fixedColumns[10].width = branchColumns.Count * 120;
            // The first array is the top header row and the second is the store row beneath it.
            var headerColumns = new List<t_sys_grid_column_setting[]>();
            headerColumns.Add(fixedColumns.ToArray());
            headerColumns.Add(branchColumns.ToArray());
            return headerColumns;
        }
        #endregion

    }
}
