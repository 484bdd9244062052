/*
 * Builds a sales-and-stock report in which each size has its own column, for an on-screen grid and
 * for an Excel export. GetFixedColumns supplies the fixed first header row, with the operator's
 * saved width, order, visibility and title laid over the defaults. GetHorizontalColumns adds a
 * second header row with one column per size found in sales data, and sizes the group header to
 * span them. Query runs a stored procedure, numbers the rows, renames columns from an alias list
 * and removes items outside the operator's category or brand grants. Export calls Query in export
 * mode, then GetFixedColumns again for captions and hidden columns, adds a total row and writes
 * the file under ~/ExportFiles.
 */
using System;
using System.Collections.Generic;
using ExportHelper = EVMETOR.ESHOP5.Common.ExcelHelper;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Linq;
using System.Data;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// Uses Repository, SysSettingSrv, CreateSqlParametersFromJson, GrantByBranch and Logger
    /// inherited from BaseGridAppService; none of them are declared here.
    /// </summary>
    public class RptSaleSummaryAndStockSizeHorizontalAppService : BaseGridAppService
    {
        public RptSaleSummaryAndStockSizeHorizontalAppService()
            : base()
        {
            // The day range is read once per instance, so a later change to the setting is seen
            // only by services created afterwards; Query itself does not consult it.
            _queryDayRange = this.SysSettingSrv.ReportQueryDayRange();
        }

        /// <summary>
        /// Backing value for QueryDayRange, set only in the constructor.
        /// </summary>
        int _queryDayRange;

        /// <summary>
        /// 可查询时间范围（单位：天）
        /// </summary>
        public int QueryDayRange { get { return _queryDayRange; } }

        #region 横向报表列

        /// <summary>
        /// Returns a new list on every call, so callers may change it freely (GetHorizontalColumns
        /// sets colspan and width on it). Entries with rowspan 2 span both header rows; the one
        /// entry with colspan is the "销量/库存" group header above the size columns. Callers find that
        /// group header by list position (index 10), not by field or orderIndex, so adding or
        /// removing an entry before it shifts the index GetHorizontalColumns writes to.
        /// </summary>
        private List<t_sys_grid_column_setting> GetFixedColumns(string CurrentOperId)
        {
            // The list order is the default display order; orderIndex values repeat (5, 666), and
            // the group header has an empty field and keeps the default orderIndex.
            var columns = new List<t_sys_grid_column_setting>()
            {
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "branch_no", title = "分店编码", width = 80, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=0,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "branch_name", title = "分店名称", width = 100, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=1,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "item_no", title = "款号", width = 120, align="left", halign="center", formatter="itemNo", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=2,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "item_name", title = "品名", width = 150, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=3,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "item_subno", title = "自编码", width = 120, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=4,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "item_clsname", title = "类别", width = 90, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "item_brandname", title = "品牌", width = 90, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "main_supcust", title = "供应商编码", width = 70, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "sup_name", title = "供应商名称", width = 120, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "color_name", title = "花色", width = 90, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "", title = "销量/库存", width = 300, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",operId="",colspan=1},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "sumqty", title = "销售总量", width = 67, align="right", halign="center", formatter="qty", editable="0", editor="", sortable="0", hidden="0", checkbox="", isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "sumstock", title = "库存总量", width = 67, align="right", halign="center", formatter="qty", editable="0", editor="", sortable="0", hidden="0", checkbox="", isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "newprod_tiem", title = "上市时间", width = 80, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "year_no", title = "年份", width = 80, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "season_name", title = "季节", width = 80, align="left", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="0", checkbox="0", isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "price", title = "销售单价", width = 67, align="right", halign="center", formatter="price", editable="0", editor="", sortable="0", hidden="0", checkbox="", isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "sumamt", title = "销售金额", width = 100, align="right", halign="center", formatter="amount", editable="0", editor="", sortable="0", hidden="0", checkbox="", isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "sumstockamt", title = "库存售价金额", width = 100, align="right", halign="center", formatter="amount", editable="0", editor="", sortable="0", hidden="0", checkbox="", isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting{flag="RptSaleSummaryAndStockSizeHorizontal", field = "item_picture", title = "图片", width = 67, align="right", halign="center", formatter="", editable="0", editor="", sortable="0", hidden="1", checkbox="", isPrint="0",styler="",orderIndex=999,operId="",rowspan=2}
            };

            //读取客户自定义格式信息
            using (var context = new EvmetorRepository())
            {
                // With no operator id the defaults are returned unchanged and no query runs.
                if (!string.IsNullOrEmpty(CurrentOperId))
                {
                    // Loads only this report's saved rows for this operator; they are matched by
                    // field below, so their order does not affect the result.
                    var customColumns = context.Query<t_sys_grid_column_setting>(t => t.flag == "RptSaleSummaryAndStockSizeHorizontal" && t.operId == CurrentOperId, t => t.orderIndex, true).ToList();
                    foreach (var col in columns)
                    {
                        // A saved row matches a default column by field; the group header's empty
                        // field matches only a saved row whose field is also empty.
                        var temp = customColumns.FirstOrDefault(e => e.flag == col.flag && e.field == col.field);
                        if (temp != null)
                        {
                            // Only width, orderIndex, hidden, isPrint and title are taken from the
                            // saved row; formatter, alignment and spans always keep their
                            // defaults.
                            col.width = temp.width;
                            col.orderIndex = temp.orderIndex;
                            col.hidden = temp.hidden;
                            col.isPrint = temp.isPrint;
                            col.title = temp.title;
                        }
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// Returns two arrays: the fixed header row and the size row. Size columns get sequential
        /// fields bc_10, bc_11 and so on, plus operId "alias". The sizes come from every barcode
        /// present in t_rm_daysum, without the date or branch filters that Query applies.
        /// </summary>
        public List<t_sys_grid_column_setting[]> GetHorizontalColumns(string CurrentOperId)
        {
            #region 横向列

            var firstColumns = GetFixedColumns(CurrentOperId);

            // Sizes missing from t_bd_size_code appear as '未定义' with sort 0. Ordering by sort_no
            // and then size_id fixes the left-to-right order, and with it which bc_ number each
            // size receives.
            var sql = @"SELECT distinct barcode.size_id,isnull(size.size_name,'未定义') size_name,isnull(sort_no,0) sort_no
										FROM dbo.t_bd_item_barcode barcode
										left join t_bd_size_code size on barcode.size_id = size.size_id
										WHERE item_barcode IN (
											SELECT item_barcode FROM t_rm_daysum
										)
										order by isnull(sort_no,0),barcode.size_id";

            var secondColumns = new List<t_sys_grid_column_setting>();

            // The SQL is a constant with no parameters, so every call yields the same size list
            // for the same data.
            var childtable = this.Repository.Database.SqlQueryForDatatable(sql);

            if (childtable.Rows.Count > 0)
            {
                // When the database setting is 1, size cells use a formatter that shows zero as
                // empty; otherwise, including when the setting is absent, the plain bold formatter
                // is used.
                bool rptQtyIsZeroShowEmpty = ConfigManager.GetDBConfig<int>("RptQty_IsZero_ShowEmpty", 0) == 1;
                // Fixed field names, used to skip any size whose lowercased name equals one of
                // them.
                var fieldList = firstColumns.Select(c => c.field).ToList();
                // Numbering starts at 10; for example, sizes S, M, L give fields bc_10, bc_11,
                // bc_12 with orderIndex 10, 11, 12.
                int i_index = 10;

                #region 子码
                foreach (DataRow dr in childtable.Select())
                {
                    //子码名称作为列头
                    var title = dr["size_name"].ToString().Trim();

                    // 如果子码在列表里有重复，就不显示了，不要显示到exceL里面去了
                    string atitle = "bc_";

                    // The comparison is on the lowercased title against lowercase fixed fields, so
                    // a size named "Price" is skipped because "price" is a fixed field. A skipped
                    // size does not advance i_index, so the bc_ numbers stay contiguous.
                    if (fieldList.IndexOf(title.ToLower()) == -1)
                    {
                        var column = new t_sys_grid_column_setting
                        {
                            flag = "RptSaleSummaryAndStockSizeHorizontal",
                            field = atitle + i_index.ToString(),
                            title = title,
                            width = 120,
                            align = "center",
                            halign = "center",
                            formatter = rptQtyIsZeroShowEmpty ? "strBoldForQtyZeroShowEmpty" : "strBold",
                            editable = "0",
                            editor = "",
                            sortable = "0",
                            hidden = "0",
                            checkbox = "0",
                            isPrint = "1",
                            styler = "",
                            orderIndex = i_index,
                            operId = "alias"
                        };

                        // Incremented only for added columns, so the final value minus 10 equals
                        // the number of size columns.
                        i_index++;

                        secondColumns.Add(column);
                    }
                }
                #endregion

            }
            else
            {
                // With no sizes, a single placeholder column keeps the group header from spanning
                // zero columns.
                var i_index = 10;
                //子码名称作为列头
                secondColumns.Add(new t_sys_grid_column_setting
                {
                    flag = "RptSaleSummaryAndStockSizeHorizontal",
                    field = "bc_" + i_index,
                    title = "无销售子码",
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
                    orderIndex = i_index,
                    operId = "alias"
                });
            }

            // Index 10 is the "销量/库存" group header. Its span equals the number of size columns and
            // its width is 120 per column, replacing any saved width; for example, 4 sizes give
            // colspan 4 and width 480.
            firstColumns[10].colspan = secondColumns.Count;
            firstColumns[10].width = secondColumns.Count * 120;

            // Order matters to the caller: element 0 is the top header row and element 1 the size
            // row beneath it.
            var allColumns = new List<t_sys_grid_column_setting[]> { firstColumns.ToArray(), secondColumns.ToArray() };
            return allColumns;

            #endregion
        }

        #endregion

        /// <summary>
        /// 主表数据查询。只负责字符串的转义，业务逻辑交由存储过程
        /// </summary>
        /// <param name="conditions">查询条件</param>
        /// <returns>查询结果</returns>
        public virtual DataTable Query(Dictionary<string, JToken> conditions, bool isExport = false)
        {
            // Query forwards the listed filter keys from conditions to
            // pr_sale_stock_barcodehorizontal as SqlParameters through the base helper. Dates, the
            // stock flag, the branch grant clause and an output count parameter are appended
            // below; all filtering by those values happens inside the procedure.
            var parameters = CreateSqlParametersFromJson(conditions,
                "item_no",
                "branch_no",
                "item_clsno",
                "item_subno",
                "item_rem",
                "item_brand",
                "item_barcode",
                "online_year",
                "year_no",
                "season_id",
                "supcust_no");

            // A supplied beginDate is passed on as the caller's string with no parsing; if it is
            // absent, the default is one month before now.
            if (conditions.Keys.Contains("beginDate"))
            {
                var beginDate = conditions["beginDate"].ToObject<string>();
                parameters.Add(new SqlParameter("@beginDate", beginDate));
            }
            else
            {
                // "yyy" prints a four-digit year in full, so the default has the same shape as
                // yyyy-MM-dd.
                parameters.Add(new SqlParameter("@beginDate", DateTime.Now.AddMonths(-1).ToString("yyy-MM-dd")));
            }

            if (conditions.Keys.Contains("endDate"))
            {
                var endDate = conditions["endDate"].ToObject<string>();
                parameters.Add(new SqlParameter("@endDate", endDate));
            }
            else
            {
                parameters.Add(new SqlParameter("@endDate", DateTime.Now.ToString("yyy-MM-dd")));
            }

            // @greaterthan is 1 only when only_validStock is sent and true; in every other case it
            // is 0.
            if (conditions.Keys.Contains("only_validStock"))
            {
                var onlyValidStock = conditions["only_validStock"].ToObject<bool>();
                parameters.Add(new SqlParameter("@greaterthan", onlyValidStock ? 1 : 0));
            }
            else
            {
                parameters.Add(new SqlParameter("@greaterthan", SqlDbType.SmallInt) { Value = 0 });
            }

            // Session values missing from conditions fall back to empty strings, and IsAreaLogin
            // falls back to false.
            var currentOperId = conditions.ContainsKey("CurrentOperId") ? conditions["CurrentOperId"].ToString() : "";

            var currentBranchNo = conditions.ContainsKey("CurrentBranchNo") ? conditions["CurrentBranchNo"].ToString() : "";
            var currentBranchTradeType = conditions.ContainsKey("CurrentBranchTradeType") ? conditions["CurrentBranchTradeType"].ToString() : "";
            var isAreaLogin = conditions.ContainsKey("IsAreaLogin") ? Converter.Get<bool>(conditions["IsAreaLogin"], false) : false;
            var currentAreaNo = conditions.ContainsKey("CurrentAreaNo") ? conditions["CurrentAreaNo"].ToString() : "";

            // Null when the id is empty or unknown; it is used only after the query, to decide
            // whether the operator sees every item.
            var operatorEntity = this.Repository.t_sys_operator.Where(e => e.oper_id == currentOperId).FirstOrDefault();
            // GrantByBranch builds a branch restriction on column branch_no of alias "a", which is
            // passed to the procedure as a string parameter.
            var grantWhere = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            parameters.Add(new SqlParameter("@grantBranch", grantWhere));

            // Declared as an output parameter with an initial value of -1.
            var totalCountParam = new SqlParameter("@totalCount", -1) { Direction = ParameterDirection.Output };
            parameters.Add(totalCountParam);

            //查询横向报表
            var resultTab = this.Repository.Database.SqlQueryForDatatable("pr_sale_stock_barcodehorizontal", CommandType.StoredProcedure, parameters.ToArray());

            // An empty result skips row numbering, renaming and grant filtering, and is returned
            // with only TableName set.
            if (resultTab.Rows.Count > 0)
            {
                // rn is a 1-based number in procedure order, assigned before grant filtering.
                // Filtered rows keep their numbers, so gaps can appear: if row 2 of rows 1–3 is
                // removed, 1 and 3 remain.
                int rn = 1;
                resultTab.Columns.Add(new DataColumn("rn", typeof(int)));
                resultTab.Rows.OfType<DataRow>().ToList().ForEach(row =>
                {
                    row["rn"] = rn;
                    rn++;
                });

                #region 重新命名返回记录字段

                // alias is an array of {key, value} pairs; a key that matches no result column is
                // ignored.
                if (conditions.Keys.Contains("alias"))
                {
                    var setting = conditions["alias"].ToObject<JArray>();
                    if (setting != null)
                    {
                        setting.OfType<JToken>().ToList().ForEach(item =>
                        {
                            var key = item.Value<string>("key");
                            var value = item.Value<string>("value");

                            var column = resultTab.Columns.OfType<DataColumn>().FirstOrDefault(f => f.ColumnName == key);

                            if (column != null)
                            {
                                // In export mode the column keeps its procedure name and only the
                                // caption takes the alias value. Export's total row recognises
                                // size columns by "bc_" in that caption.
                                if (isExport)
                                {
                                    column.ColumnName = key;
                                    column.Caption = value;
                                }
                                else
                                {
                                    // For the grid, the column is renamed to the alias value so it
                                    // matches the fields produced by GetHorizontalColumns.
                                    column.ColumnName = value;
                                    column.Caption = value;
                                }
                            }
                        });
                    }
                }

                #endregion

                #region 商品模块权限控制

                // Commits the rn values so all rows are Unchanged before they are returned or
                // copied.
                resultTab.AcceptChanges();
                #region 需要控制权限的功能：查看进价、查看进销存成本
                // 确定是否需要修改操作
                if (this.SysSettingSrv.GetSystemValByVarId("price_data_grant", "0") == "0")
                {
                    return resultTab;
                }

                // 如果 data_grant == "1",表示拥有全部数据权限，继续显示全部商品信息
                if (operatorEntity != null && operatorEntity.data_grant == "1")
                {
                    return resultTab;
                }

                #endregion

                var operService = new OperGrantService();
                // Operator "1001" and operators that SuperGrant_flag reports as administrators are
                // never filtered.
                var superFlag = operService.SuperGrant_flag(currentOperId);     // 判断是否是管理员
                if (currentOperId != "1001" && !superFlag)
                {
                    // Only operators with at least one role row are filtered; others receive the
                    // full result.
                    var operRole = this.Repository.t_sys_oper_roles.Where(e => e.oper_id == currentOperId).FirstOrDefault();
                    if (operRole != null)
                    {
                        #region 判断登录人员是否设置数据权限。如果设置则需要进入是否对商品信息进行控制的判断

                        // Category grants (data_type "0") are matched against the first two
                        // characters of item_clsno, so grant "01" admits item_clsno "0103".
                        var catalogNos = (from t in this.Repository.t_sys_oper_data_grant
                                          where t.oper_id == currentOperId &&
                                          t.data_type == "0"
                                          && t.data_grant == "1"
                                          select (t.data_no.Trim())).ToList();

                        // Brand grants (data_type "1") are trimmed here but compared with
                        // item_brand exactly as the row holds it.
                        var brandNos = (from t in this.Repository.t_sys_oper_data_grant
                                        where t.oper_id == currentOperId &&
                                        t.data_type == "1"
                                        && t.data_grant == "1"
                                        select (t.data_no.Trim())).ToList();
                        // Clone copies the schema only. A row is kept if its category or its brand
                        // is granted; an item_clsno shorter than two characters can pass only
                        // through its brand. An operator with a role but no grants ends up with no
                        // rows.
                        var resultTabFilter = resultTab.Clone();
                        foreach (DataRow dataRow in resultTab.Rows)
                        {
                            var clasrowno = dataRow["item_clsno"].ToString();

                            if (clasrowno.Length > 1 && catalogNos.Contains(clasrowno.Substring(0, 2)))
                            {
                                var newrow = resultTabFilter.NewRow();
                                // The NewRow result is replaced and dropped; only the source row's
                                // values are added, so the copy belongs to the filtered table.
                                newrow = dataRow;
                                resultTabFilter.Rows.Add(newrow.ItemArray);
                            }
                            else if (brandNos.Contains(dataRow["item_brand"].ToString()))
                            {
                                var newrow = resultTabFilter.NewRow();
                                newrow = dataRow;
                                resultTabFilter.Rows.Add(newrow.ItemArray);
                            }
                        }
                        // The filtered table, including rn, replaces the original and keeps the
                        // original's numbering.
                        resultTab.Clear();
                        resultTab = resultTabFilter;
                        resultTab.AcceptChanges();
                        #endregion
                    }
                }

                #endregion
            }
            // Reached by the empty result and by the filtered path.
            resultTab.TableName = "RptSaleSummaryAndStockSizeHorizontal";

            return resultTab;
        }

        /// <summary>
        /// Export returns true with filePath set to the relative "ExportFiles/&lt;name&gt;".
        /// Otherwise it returns false with error set, including for any exception, which is logged.
        /// filePath is only assigned once the target path passes the folder check.
        /// </summary>
        public bool Export(Dictionary<string, JToken> conditions, ref string filePath, ref string error)
        {
            try
            {
                #region 导出数据相关处理

                // Export mode keeps procedure column names and puts alias values in captions,
                // which the total row and caption steps below depend on.
                var tab = this.Query(conditions,true);
                if (tab != null)
                {
                    // item_clsno and item_brand exist only for Query's grant filter and are
                    // dropped from the file.
                    if (tab.Columns.Contains("item_clsno"))
                    {
                        //因为权限控制而筛选此列
                        tab.Columns.Remove("item_clsno");
                    }
                    if (tab.Columns.Contains("item_brand"))
                    {
                        //因为权限控制而筛选此列
                        tab.Columns.Remove("item_brand");
                    }
                    if (tab.Rows.Count > 0)
                    {
                        #region 添加合计行
                        // Taken before the total row is added, so the size sums below exclude it.
                        var drs = tab.Select();
                        // Columns never summed even when numeric; all other int and decimal
                        // columns get a SUM.
                        string[] filterNames = new string[] { "item_no", "item_subno", "item_name", "branch_no", "branch_name", "color_name", "item_clsno", "item_brand", "item_clsname" ,
                                "item_brandname","main_supcust","sup_name","newprod_tiem","year_no","season_name","price","item_picture","rn"};

                        var summaryRow = tab.NewRow();

                        tab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
                        {
                            // Compute runs before the total row is added to the table, so the
                            // total never counts itself; SUM skips NULL cells.
                            if (!filterNames.Contains(col.ColumnName) && (col.DataType == typeof(decimal) || col.DataType == typeof(int)))
                            {
                                string computeExpression = string.Format("SUM({0})", col.ColumnName);
                                object ss = tab.Compute(computeExpression, "");
                                summaryRow[col.ColumnName] = ss;
                            }
                            else if (col.Caption.Contains("bc_"))
                            {
                                decimal sumsalenum = 0.00M;
                                decimal sumstocknum = 0.00M;

                                foreach (DataRow dr in drs)
                                {
                                    string a = Converter.Get<string>(dr[col.ColumnName]);
                                    sumsalenum += Converter.Get<decimal>(a.Split('/')[0], 0);
                                    sumstocknum += Converter.Get<decimal>(a.Split('/')[1], 0);
                                }

                                var newstr = sumsalenum.ToString() + '/' + sumstocknum.ToString();
                                summaryRow[col.ColumnName] = newstr;
                            }
                            else
                            {
                                // Text and filtered columns get no value in the total row, so they
                                // must allow DBNull for Rows.Add to succeed.
                                col.AllowDBNull = true;
                            }
                        });

                        // The total label goes in item_name, so that column must be present in the
                        // result.
                        summaryRow["item_name"] = "合计";
                        tab.Rows.Add(summaryRow);
                        #endregion
                    }
                    else
                    {
                        error = "没有数据导出！";
                        return false;
                    }

                    // CurrentOperId is required here; a missing key throws and is reported through
                    // the catch.
                    var CurrentOperId = conditions["CurrentOperId"].ToObject<string>();
                    //固定列
                    var fixedColumns = GetFixedColumns(CurrentOperId);
                    List<string> removeList = new List<string>();
                    tab.Columns.OfType<DataColumn>().ToList().ForEach(c =>
                    {
                        // Column names are matched to fixed fields without regard to case; matches
                        // take the operator's title, and those the operator hides are removed.
                        var setting = fixedColumns.SingleOrDefault(fc => string.Equals(fc.field, c.ColumnName, StringComparison.CurrentCultureIgnoreCase));
                        if (setting != null)
                        {
                            c.Caption = setting.title;
                            if (setting.hidden == "1")
                            {
                                removeList.Add(c.ColumnName);
                            }
                        }
                    });

                    // item_picture is hidden by default, so it reaches the file only when
                    // export_img is "1", even if the operator has hidden it.
                    var isExportImg = conditions.ContainsKey("export_img") && conditions["export_img"].ToString() == "1";
                    //是否要导出图片
                    if (isExportImg && removeList.Contains("item_picture"))
                    {
                        removeList.Remove("item_picture");
                    }

                    foreach (var column in removeList)
                    {
                        tab.Columns.Remove(column);
                    }

                    #region 如果是导出图片，则将图片转换成文件路径
                    // Only the first 50 rows, the total row among them, get a picture path: a
                    // server path from MapPath if the file exists, otherwise empty. Later rows are
                    // blanked. Blank source values are left as they are.
                    if (isExportImg)
                    {
                        int imgsarength = 0;
                        foreach (DataRow dr in tab.Rows)
                        {
                            if (imgsarength < 50)
                            {
                                //注意在导出excel方面图片路径要写绝对路径
                                string filestr = dr["item_picture"].ToString().Trim();
                                if (filestr.Length > 0)
                                {
                                    filestr = System.Web.HttpContext.Current.Server.MapPath(filestr);
                                    if (!File.Exists(filestr))
                                    {
                                        filestr = string.Empty;
                                    }
                                    dr["item_picture"] = filestr;
                                }
                            }
                            else
                            {
                                dr["item_picture"] = string.Empty;
                            }

                            imgsarength++;
                        }
                        // Pictures are moved to the last column.
                        tab.Columns["item_picture"].SetOrdinal(tab.Columns.Count - 1);
                    }
                    #endregion

                    //更改列头名称
                    if (tab.Columns.Contains("rn"))
                    {
                        // rn becomes the first column, captioned 行号.
                        tab.Columns["rn"].Caption = "行号";
                        tab.Columns["rn"].SetOrdinal(0);
                    }

                    // The count includes the total row. At 65535 rows or more the file switches to
                    // xlsx, because the xls sheet format is limited to 65536 rows including the
                    // header.
                    var isBigExcel = tab.Rows.Count >= 65535;

                    var reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
                    var fileName = string.Empty;
                    var extName = "xls";
                    if (isBigExcel) extName = "xlsx";
                    // The name is reportName, then a timestamp to the second, then the extension;
                    // reportName comes from the caller unchanged.
                    fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"), extName);

                    #region 定义文件路径

                    //判断代码目录下面有没有储存Excel的文件夹
                    var fileDir = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
                    // The folder is created on first use. IIS_IUSRS gets Modify with
                    // ContainerInherit plus InheritOnly, so the rule applies to subfolders created
                    // inside it, not to the folder itself.
                    if (!Directory.Exists(fileDir))
                    {
                        DirectoryInfo di = Directory.CreateDirectory(fileDir);
                        System.Security.AccessControl.DirectorySecurity ds = new System.Security.AccessControl.DirectorySecurity();
                        ds.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS",
                              System.Security.AccessControl.FileSystemRights.Modify,
                              System.Security.AccessControl.InheritanceFlags.ContainerInherit,
                              System.Security.AccessControl.PropagationFlags.InheritOnly,
                              System.Security.AccessControl.AccessControlType.Allow));
                        di.SetAccessControl(ds);
                    }

                    // The full target path must lie directly in the export folder. A reportName
                    // such as "../x" resolves outside it and fails the first test; "sub/x" lands
                    // in a subfolder and fails the second.
                    var baseDir = Path.GetFullPath(fileDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    var targetPath = Path.GetFullPath(Path.Combine(baseDir, fileName));
                    if (!targetPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)
                        || !string.Equals(Path.GetDirectoryName(targetPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        error = "导出文件名无效！";
                        return false;
                    }

                    // The absolute path is what the writer needs; on success it is replaced by the
                    // relative form the caller returns to the client.
                    filePath = targetPath;

                    #endregion

                    // Lowercased fixed field names, leaving out the group header's empty field,
                    // plus rn, are passed to the writer alongside the table.
                    var columns = fixedColumns.Where(c => !string.IsNullOrWhiteSpace(c.field)).Select(c => c.field.ToLower()).Concat(new string[] { "rn" }).ToArray();
                    var isSuccess = ExportHelper.SizeHorizontalExport(isBigExcel, filePath, columns, tab, ref error);
                    if (isSuccess)
                    {
                        filePath = string.Format("ExportFiles/{0}", fileName);
                    }
                    return isSuccess;
                }
                // Reached only when Query returns null.
                error = "没有数据导出！";
                return false;
                #endregion
            }
            catch (Exception ex)
            {
                // Any failure in the steps above is logged, and its message is returned in error
                // with false.
                Logger.Error(ex);
                error = ex.Message;
                return false;
            }
        }

    }
}
