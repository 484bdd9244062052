/*
 * Produces a per-item report of sales and stock that is shown in a grid or exported to an Excel
 * file. Query turns the caller's JSON conditions into SQL parameters and runs the stored procedure
 * pr_sale_stock_branchhorizontal. It then filters the rows in memory, numbers them in a new "rn"
 * column and renames or re-captions columns from an alias list. Unless the price-grant setting or
 * the operator's rights exempt them, it keeps only rows whose class or brand the operator is
 * granted. Export calls Query in export mode, drops the two grant columns and appends a totals
 * row. It then applies the titles and hidden flags from GetFixedColumns, which holds a built-in
 * column list overlaid with the operator's saved column settings, and writes the table into the
 * ExportFiles folder through ExcelHelper.SizeHorizontalExport.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleSummaryAndStockBranchHorizontalAppService : BaseGridAppService
    {

        /// <summary>
        /// Returns the built-in column layout for this report, with the current operator's saved
        /// width, order, visibility, print flag and title laid over it. Export uses the result both
        /// to caption and hide columns and to build the field list it passes to the Excel writer.
        /// </summary>
        private List<t_sys_grid_column_setting> GetFixedColumns(string CurrentOperId)
        {
            // The built-in entries all carry rowspan 2, except the "销量/库存" group header, which has
            // an empty field, colspan 1 and no orderIndex. Export leaves that header out of its
            // field list because its field is blank, and no data column can match it.
            var list = new List<t_sys_grid_column_setting>()
            {
                new t_sys_grid_column_setting()
                {
                    // The flag is the key that ties these entries to the operator's saved rows
                    // loaded below, so it must match the flag used in that query.
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="item_no",
                    title="款号",
                    width=120,
                    align="left",
                    halign="center",
                    formatter="itemNo",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=2,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="item_name",
                    title="品名",
                    width=150,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=3,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="item_subno",
                    title="自编码",
                    width=120,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=4,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="item_clsname",
                    title="类别",
                    width=90,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="item_brandname",
                    title="品牌",
                    width=90,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },

                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="main_supcust",
                    title="供应商编码",
                    width=70,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },

                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="sup_name",
                    title="供应商名称",
                    width=120,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },

                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="color_name",
                    title="花色",
                    width=90,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="size_name",
                    title="尺码",
                    width=90,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="item_barcode",
                    title="子码",
                    width=120,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="",
                    title="销量/库存",
                    width=300,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    operId="",
                    colspan = 1
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="sumqty",
                    title="销售总量",
                    width=67,
                    align="right",
                    halign="center",
                    formatter="qty",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="",
                    isPrint="1",
                    styler="",
                    orderIndex=666,
                    operId="",
                    rowspan=2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="sumstock",
                    title="库存总量",
                    width=67,
                    align="right",
                    halign="center",
                    formatter="qty",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="",
                    isPrint="1",
                    styler="",
                    orderIndex=666,
                    operId="",
                    rowspan=2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="newprod_tiem",
                    title="上市时间",
                    width=80,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="year_no",
                    title="年份",
                    width=80,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="season_name",
                    title="季节",
                    width=80,
                    align="left",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="0",
                    isPrint="1",
                    styler="",
                    orderIndex=5,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="price",
                    title="销售单价",
                    width=67,
                    align="right",
                    halign="center",
                    formatter="price",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="",
                    isPrint="1",
                    styler="",
                    orderIndex=666,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="sumamt",
                    title="销售金额",
                    width=100,
                    align="right",
                    halign="center",
                    formatter="amount",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="",
                    isPrint="1",
                    styler="",
                    orderIndex=666,
                    operId="",
                    rowspan = 2
                },
                 new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="sumstockamt",
                    title="库存售价金额",
                    width=100,
                    align="right",
                    halign="center",
                    formatter="amount",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="0",
                    checkbox="",
                    isPrint="1",
                    styler="",
                    orderIndex=666,
                    operId="",
                    rowspan = 2
                },
                new t_sys_grid_column_setting()
                {
                    flag="RptSaleSummaryAndStockBranchHorizontal",
                    field="item_picture",
                    title="图片",
                    width=67,
                    align="right",
                    halign="center",
                    formatter="",
                    editable="0",
                    editor="",
                    sortable="0",
                    hidden="1",
                    checkbox="",
                    isPrint="0",
                    styler="",
                    orderIndex=999,
                    operId="",
                    rowspan = 2
                },
            };
            // The repository is opened only for the overlay lookup and is disposed before the list
            // is returned.
            using (var sr = new EvmetorRepository())
            {
                // With no operator id, the built-in defaults are returned unchanged and no query
                // runs.
                if (!string.IsNullOrEmpty(CurrentOperId))
                {
                    // Loads every saved column setting that this operator has for this report,
                    // ordered by orderIndex.
                    var cols = sr.Query<t_sys_grid_column_setting, int?>(t => t.flag == "RptSaleSummaryAndStockBranchHorizontal" && t.operId == CurrentOperId, t => t.orderIndex, true).ToList();
                    foreach (var col in list)
                    {
                        // Matches on flag and field. If several saved rows share a field, the
                        // first in query order wins. Saved rows whose field is not in the built-in
                        // list are ignored.
                        t_sys_grid_column_setting res = cols.FirstOrDefault(e => e.flag == col.flag && e.field == col.field);
                        if (res != null)
                        {
                            // Only these five properties are taken from the saved row. Alignment,
                            // formatter, spans and the other settings always stay as defined
                            // above.
                            col.width = res.width;
                            col.orderIndex = res.orderIndex;
                            col.hidden = res.hidden;
                            col.isPrint = res.isPrint;
                            col.title = res.title;
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// isExport changes only how alias entries are applied. In export mode a column keeps its
        /// field name and only its caption changes, so Export can still find columns such as
        /// item_name by field.
        /// </summary>
        public virtual DataTable Query(Dictionary<string, JToken> conditions, bool isExport = false)
        {
            // The listed condition keys go through the base class helper. The date range, the
            // stock flag, the branch grant and the output count are added by hand below.
            IList<SqlParameter> sqlParameters = this.CreateSqlParametersFromJson(conditions, "item_no", "item_clsno", "item_subno", "item_rem", "item_brand", "item_barcode", "color_id", "size_id", "online_year", "year_no", "season_id", "supcust_no");

            if (conditions.Keys.Contains("beginDate"))
            {
                // The date is passed to the procedure as the caller's string, with no parsing
                // here.
                var beginDate = conditions["beginDate"].ToObject<string>();
                sqlParameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            else
            {
                // Defaults to one month before now. The "yyy" year pattern prints a four-digit
                // year in full, so the string has the form year-month-day.
                sqlParameters.Add(new SqlParameter("@beginDate", DateTime.Now.AddMonths(-1).ToString("yyy-MM-dd")));
            }

            if (conditions.Keys.Contains("endDate"))
            {
                var endDate = conditions["endDate"].ToObject<string>();
                sqlParameters.Add(new SqlParameter("@endDate", endDate));
            }
            else
            {
                sqlParameters.Add(new SqlParameter("@endDate", DateTime.Now.ToString("yyy-MM-dd")));
            }

            if (conditions.Keys.Contains("only_validStock"))
            {
                bool only_validStock = conditions["only_validStock"].ToObject<bool>();
                // True becomes 1 and false becomes 0 for @greaterthan. When the key is absent, the
                // default below is 0, typed as SmallInt.
                sqlParameters.Add(new SqlParameter("@greaterthan", only_validStock ? 1 : 0));
            }
            else
            {
                sqlParameters.Add(new SqlParameter("@greaterthan", SqlDbType.SmallInt) { Value = 0 });
            }
            // Missing session keys fall back to an empty string, or to false for IsAreaLogin.
            // These values feed both the branch grant string and the operator lookups below.
            string currentOperId = conditions.ContainsKey("CurrentOperId") ? conditions["CurrentOperId"].ToString() : "";
            string CurrentBranchNo = conditions.ContainsKey("CurrentBranchNo") ? conditions["CurrentBranchNo"].ToString() : "";
            string CurrentBranchTradeType = conditions.ContainsKey("CurrentBranchTradeType") ? conditions["CurrentBranchTradeType"].ToString() : "";
            var IsAreaLogin = conditions.ContainsKey("IsAreaLogin") ? conditions["IsAreaLogin"].Get<bool>(false) : false;
            var CurrentAreaNo = conditions.ContainsKey("CurrentAreaNo") ? conditions["CurrentAreaNo"].ToString() : "";

            // oper is null when the id is empty or unknown. In that case the data_grant shortcut
            // further down is simply not taken.
            var oper = Repository.t_sys_operator.FirstOrDefault(e => e.oper_id == currentOperId);

            // Builds the branch restriction against alias "a" and column "branch_no". The
            // resulting string is handed to the procedure as @grantBranch.
            string grantByBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, CurrentBranchNo, CurrentBranchTradeType, IsAreaLogin, CurrentAreaNo);
            sqlParameters.Add(new SqlParameter("@grantBranch", grantByBranch));

            // Registered as an output parameter with an initial value of -1. Its value is not read
            // after the call.
            SqlParameter paraTotalCount = new SqlParameter("@totalCount", -1) { Direction = ParameterDirection.Output };
            sqlParameters.Add(paraTotalCount);

            DataTable resultTab = Repository.Database.SqlQueryForDatatable("pr_sale_stock_branchhorizontal", CommandType.StoredProcedure, sqlParameters.ToArray());
            if (conditions.Keys.Contains("filter"))
            {
                // The filter is a DataTable.Select expression evaluated in memory over the
                // procedure's columns. When nothing matches, an empty clone is used, because
                // CopyToDataTable throws on an empty row set, and the clone keeps the schema for
                // the steps below.
                var filter = conditions["filter"].ToObject<string>();
                var drs = resultTab.Select(filter);
                if (drs != null)
                {
                    resultTab = drs.Length > 0 ? drs.CopyToDataTable() : resultTab.Clone();
                }
            }
            // When there are no rows, numbering, aliasing and grant filtering are all skipped. The
            // table is still named and returned.
            if (resultTab.Rows.Count > 0)
            {
                // Rows are numbered 1, 2, 3 and so on in their current order, after the text
                // filter. Because this happens before the grant filter below, any rows that filter
                // drops leave gaps in rn.
                int rn = 1;
                resultTab.Columns.Add(new DataColumn("rn", typeof(System.Int32)));
                resultTab.Rows.OfType<DataRow>().ToList().ForEach(row => { row["rn"] = rn; rn++; });
                if (conditions.Keys.Contains("alias"))
                {
                    // Each alias entry is an object whose "key" is a column field and whose
                    // "value" is the display name. Entries whose key matches no column are
                    // skipped.
                    var jarr = conditions["alias"].ToObject<JArray>();
                    if (jarr != null)
                        jarr.OfType<JToken>().ToList().ForEach(item =>
                        {
                            var field = item.Value<string>("key");
                            var name = item.Value<string>("value");
                            var col = resultTab.Columns.OfType<DataColumn>().FirstOrDefault(f => f.ColumnName == field);
                            if (col != null)
                            {
                                if (isExport)
                                {
                                    // In export mode the column name stays the field and only the
                                    // caption changes. Export's "bc_" caption test and its
                                    // fixed-column lookup read these names and captions.
                                    col.ColumnName = field;
                                    col.Caption = name;
                                }
                                else
                                {
                                    // In grid mode the column itself is renamed to the display
                                    // name, so later code that indexes by field name no longer
                                    // finds that column under its old name.
                                    col.ColumnName = name;
                                    col.Caption = name;
                                }
                            }
                        });
                }
                // Commits the rn values so every row is in the Unchanged state before it is copied
                // or returned.
                resultTab.AcceptChanges();



                //价格权限
                if (SysSettingSrv.GetSystemValByVarId("price_data_grant", "0") == "0")
                {
                    // When the price_data_grant setting is "0", or is unset so the default "0"
                    // applies, every row is returned. This early return also skips setting the
                    // table name.
                    return resultTab;
                }
                // 如果操作员与此用户一个群组且已经授权，可以查看参数设置为可改价商品可查看颜色，名称，进仓价的商品

                if (oper != null && oper.data_grant == "1")
                {
                    // An operator whose data_grant is "1" also gets every row, and the table name
                    // is not set on this path either.
                    return resultTab;
                }

                IOperGrantService OperGrantService = new OperGrantService();

                // Operators in a super group skip the class and brand filter below.
                bool isSuperOper = OperGrantService.SuperGrant_flag(currentOperId);//超级群组

                // 否则，查看操作员属于那些群组，是否属于可修改价格的群组。
                if (currentOperId != "1001" && !isSuperOper)//非超管
                {
                    // Only operators with at least one role row are filtered. An operator with no
                    // role row falls through and receives the full table.
                    var oper_Roles = Repository.t_sys_oper_roles.FirstOrDefault(e => e.oper_id == currentOperId);

                    if (oper_Roles != null)
                    {
                        // Grants with data_type "0" list class-code prefixes and grants with
                        // data_type "1" list brand codes. Only entries with data_grant "1" count,
                        // and every code is trimmed before comparison.
                        List<string> branchGrant_classes = Repository.t_sys_oper_data_grant.Where(e => e.oper_id == currentOperId && e.data_type == "0" && e.data_grant == "1")
                            .Select(t => t.data_no.Trim()).ToList<string>();
                        List<string> branchGrant_brands = Repository.t_sys_oper_data_grant.Where(e => e.oper_id == currentOperId && e.data_type == "1" && e.data_grant == "1")
                            .Select(t => t.data_no.Trim()).ToList<string>();

                        DataTable dataTable = resultTab.Clone();
                        foreach (DataRow dataRow in resultTab.Rows)
                        {
                            // Only the first two characters of item_clsno are compared, so "0105"
                            // is checked as "01". A class code shorter than two characters makes
                            // Substring throw. The class test runs first and brand is tried only
                            // when it fails, so each row is copied at most once.
                            if (branchGrant_classes.Contains(dataRow["item_clsno"].ToString().Substring(0, 2)))
                            {
                                var row = dataTable.NewRow();
                                row = dataRow;
                                // Adding the source row's ItemArray creates a new row in the
                                // cloned table with the same values. The row from NewRow is never
                                // attached to that table.
                                dataTable.Rows.Add(row.ItemArray);
                            }
                            else if (branchGrant_brands.Contains(dataRow["item_brand"].ToString()))
                            {
                                var row = dataTable.NewRow();
                                row = dataRow;
                                dataTable.Rows.Add(row.ItemArray);
                            }
                        }
                        // The unfiltered table is emptied and replaced by the filtered clone,
                        // whose rows are then committed.
                        resultTab.Clear();
                        resultTab = dataTable;
                        resultTab.AcceptChanges();
                    }
                }
            }
            // The name is set on every path that reaches this line, including empty results, but
            // not on the two early returns above.
            resultTab.TableName = "RptSaleSummaryAndStockBranchHorizontal";
            return resultTab;
        }

        public bool Export(Dictionary<string, JToken> conditions, ref string filePath, ref string error)
        {
            try
            {
                // Export mode keeps aliased columns under their field names, so the lookups below
                // can address them by field.
                DataTable tab = Query(conditions, true);
                if (tab != null)
                {
                    if (tab.Columns.Contains("item_clsno"))
                    {
                        // The class and brand code columns are removed before totalling, so they
                        // are neither summed nor written to the file.
                        tab.Columns.Remove("item_clsno");
                    }
                    if (tab.Columns.Contains("item_brand"))
                    {
                        tab.Columns.Remove("item_brand");
                    }
                    //合计内容
                    if (tab.Rows.Count > 0)
                    {
                        // Takes a snapshot of the data rows before the totals row exists, so the
                        // split sums below never include it.
                        DataRow[] drs = tab.Select();

                        //添加合计行
                        string[] filterNames = new[] { "item_no","item_subno", "item_name","color_name","item_clsno","item_brand", "item_clsname", "item_brandname", "main_supcust", "sup_name" , "newprod_tiem", "year_no", "season_name", "price" , "item_picture" , "rn" };
                        // Descriptive columns named in filterNames are never summed, even when
                        // their type is numeric.
                        DataRow summaryRow = tab.NewRow();
                        tab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
                        {
                            if (!filterNames.Contains(col.ColumnName))
                            {
                                // Any other int or decimal column is totalled with
                                // DataTable.Compute over all rows. For example, sumqty values 3
                                // and 5 give 8. The return then skips the caption test for that
                                // column.
                                if(col.DataType == typeof(decimal) || col.DataType == typeof(int))
                                {
                                    string calc = string.Format("SUM({0})", col.ColumnName);
                                    object val = tab.Compute(calc, "");
                                    summaryRow[col.ColumnName] = val;
                                    return;
                                }
                            }
                            // Columns whose caption contains "bc_" hold "sales/stock" strings, and
                            // each half is summed separately, with 0 as the fallback given to Get.
                            // For example, "2/10" and "3/4" total to "5/14". A value without a "/"
                            // makes the second index throw, and the outer catch then reports it as
                            // the error.
                            if (col.Caption.Contains("bc_"))
                            {
                                decimal su = 0;
                                decimal st = 0;
                                foreach (var dr in drs)
                                {
                                    var dd = dr[col.ColumnName].Get<string>();
                                    su += (dd.Split('/')[0]).Get<decimal>(0);
                                    st += (dd.Split('/')[1]).Get<decimal>(0);
                                }
                                string res = su.ToString() + "/" + st.ToString();
                                summaryRow[col.ColumnName] = res;
                            }
                            else
                            {
                                // Every other column accepts DBNull so the totals row can be added
                                // with those cells left empty.
                                col.AllowDBNull = true;
                            }
                        });
                        // The label goes in item_name, which is one of the excluded descriptive
                        // columns, so it never collides with a total.
                        summaryRow["item_name"] = "合计";
                        tab.Rows.Add(summaryRow);
                    }
                    else
                    {
                        // An empty result produces an error message and no file is written.
                        error = "没有数据导出！";
                        return false;
                    }


                    // CurrentOperId must be present in the conditions. A missing key makes the
                    // dictionary indexer throw, and the catch below reports that as the error.
                    string CurrentOperId = conditions["CurrentOperId"].ToObject<string>();
                    var fixedColumns = this.GetFixedColumns(CurrentOperId);

                    List<string> removeList = new List<string>();
                    //根据fixedColumns设置列标题
                    tab.Columns.OfType<DataColumn>().ToList().ForEach(c =>
                    {
                        // Matches the column name to a fixed field ignoring case. Fixed fields are
                        // distinct, so at most one entry matches. Unmatched columns, such as the
                        // "bc_" ones, keep the caption Query gave them.
                        t_sys_grid_column_setting fixedColTab = fixedColumns.Where<t_sys_grid_column_setting>(fc => string.Equals(fc.field, c.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                        if (fixedColTab != null)
                        {
                            c.Caption = fixedColTab.title;
                            if (fixedColTab.hidden == "1")
                            {
                                // Hidden columns are only collected during this pass and are
                                // removed afterwards. item_picture is hidden by default, so it is
                                // dropped unless the operator's saved setting shows it.
                                removeList.Add(c.ColumnName);
                            }
                        }
                    });
                    foreach (var remove in removeList)
                    {
                        tab.Columns.Remove(remove);
                    }

                    if (tab.Columns.Contains("rn"))
                    {
                        // The row number column gets its caption and is moved to the first
                        // position in the export.
                        tab.Columns["rn"].Caption = "行号";
                        tab.Columns["rn"].SetOrdinal(0);
                    }

                    // The row count includes the totals row. For example, 65534 data rows plus the
                    // total makes 65535, which switches the file to xlsx.
                    var isExcelX = tab.Rows.Count >= 65535;

                    // reportName comes from the caller and defaults to "report". It forms the
                    // start of the file name, for example report_<timestamp>.xls.
                    string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";

                    var fileName = string.Empty;
                    var ext = "xls";
                    if (isExcelX)
                    {
                        ext = "xlsx";
                    }

                    fileName += string.Format(@"{0}_{1}.{2}", reportName, System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), ext);
                    // MapPath goes through HttpContext.Current, so this only works while an HTTP
                    // request is being handled.
                    var tmp = HttpContext.Current.Server.MapPath("~/ExportFiles");
                    if (!System.IO.Directory.Exists(tmp))
                    {
                        // The access rule for IIS_IUSRS is added only when this call creates the
                        // folder. A folder that already exists keeps its current permissions.
                        DirectoryInfo di = Directory.CreateDirectory(tmp);//建立文件夹
                        DirectorySecurity dirSec = new DirectorySecurity();//设置权限
                        dirSec.AddAccessRule(new FileSystemAccessRule(@"IIS_IUSRS",
                            FileSystemRights.Modify,
                            InheritanceFlags.ContainerInherit, PropagationFlags.InheritOnly,
                            AccessControlType.Allow));
                        di.SetAccessControl(dirSec);
                    }
                    var exportPath = Path.GetFullPath(Path.Combine(tmp, fileName));
                    var exportDir = Path.GetFullPath(tmp).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // A reportName that contains path segments such as "../x" resolves outside
                    // ExportFiles. Resolving the full path and checking the prefix rejects such a
                    // name before anything is written.
                    if (!exportPath.StartsWith(exportDir, StringComparison.OrdinalIgnoreCase))
                    {
                        error = "报表名称无效！";
                        return false;
                    }
                    // filePath holds the absolute path only while the file is written. After a
                    // successful write it is replaced by the relative form below.
                    filePath = exportPath;

                    //获取grid中的列名
                    var colFields = fixedColumns.Where(c=>!string.IsNullOrWhiteSpace(c.field)).Select(c => { return c.field.ToLower(); }).Concat(new[] { "rn" }).ToArray();
                    // Hands the writer the lower-cased fixed field names plus "rn". isExcelX
                    // selects the xlsx format, and the helper reports its own failures through
                    // error.
                    var rs = ExcelHelper.SizeHorizontalExport(ch: isExcelX, filePath: filePath, filterNames: colFields, dataSource: tab, error: ref error);
                    if (rs)
                    {
                        // On success the caller receives a path relative to the site root. On
                        // failure filePath keeps the absolute path.
                        filePath = string.Format(@"ExportFiles/{0}", fileName);

                    }
                    return rs;
                }
                else
                {
                    // Reached only when Query returns null and is reported the same way as an
                    // empty result.
                    error = "没有数据导出！";
                    return false;
                }
            }
            catch (Exception err)
            {
                // Every exception raised during querying, totalling or writing ends here, is
                // logged, and its message becomes the error text.
                Logger.Error(err);
                error = err.Message;
                return false;
            }
        }
    }
}
