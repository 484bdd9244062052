/*
 * Builds the horizontal sales-and-stock report as a DataTable and writes it to an Excel file under
 * the site's ExportFiles folder. Query fills parameters from the JSON conditions, runs a stored
 * procedure, numbers the rows, relabels the per-key sale and stock columns, and may filter rows by
 * the operator's class and brand grants. Export calls Query in export mode and appends a totals
 * row. It then applies captions and hidden flags from GetFixedColumns, rounds the per-key
 * quantities and hands the table to ExcelHelper. Export reports its outcome through a bool plus
 * the ref filePath and error strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Web;
using System.IO;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Common;
using System.Data.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;



namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleSummaryAndStockHorizontalAppService : BaseGridAppService
    {

        //2018/1/5增加根据传入参数重置动态列属性
        private List<t_sys_grid_column_setting> GetFixedColumns(string CurrentOperId)
        {
            // Default column definitions for this report. Most entries use rowspan 2, while the
            // sale and stock entries set colspan 1 and leave orderIndex at its default. Several
            // entries share orderIndex values such as 666, so order among them is not fixed by
            // this list.
            List<t_sys_grid_column_setting> fixedColumns = new List<t_sys_grid_column_setting>(){ new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "branch_no", title = "分店编码", width = 80, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 0, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "item_no", title = "款号", width = 120, align = "left", halign = "center", formatter = "itemNo", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 2, operId = "" ,rowspan = 2},
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "item_name", title = "品名", width = 150, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 3, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "item_subno", title = "自编码", width = 120, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 4, operId = "" ,rowspan = 2},
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "item_clsname", title = "类别", width =  90, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 5, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "item_brandname", title = "品牌", width = 90, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 6, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "main_supcust", title = "供应商编码", width = 70, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 7, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "sup_name", title = "供应商名称", width = 120, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 8, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "color_name", title = "花色", width = 90, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 9, operId = "", rowspan = 2 },
                            #region 销售数量
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "sale", title = "销量", width = 300, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", operId = "", colspan = 1 },
                            #endregion
                            #region 库存数量
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "stock", title = "库存", width = 300, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", operId = "", colspan =  1 },
                            #endregion
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "branch_name", title = "分店名称", width = 100, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 666, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "sumqty", title = "销售总量", width = 67, align = "right", halign = "center", formatter = "qty", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 666, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "sumstock", title = "库存总量", width = 67, align = "right", halign = "center", formatter = "qty", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 667, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "first_up_date", title = "首次上货日期", width = 100, align = "center", halign = "center", formatter = "date", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 668, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "newprod_tiem", title = "上市时间", width = 80, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 669, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "year_no", title = "年份", width = 80, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 670, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "season_name", title = "季节", width = 80, align = "left", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "0", isPrint = "1", styler = "", orderIndex = 671, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "price", title = "销售单价", width = 67, align = "right", halign = "center", formatter = "price", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 672, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "sumamt", title = "销售金额", width = 100, align = "right", halign = "center", formatter = "amount", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 673, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "sumstockamt", title = "库存售价金额", width = 100, align = "right", halign = "center", formatter = "amount", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 674, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "avg_discount", title = "平均折扣", width = 100, align = "right", halign = "center", formatter = "qty", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 675, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "stock_sale_per", title = "存销比", width = 100, align = "right", halign = "center", formatter = "rate", editable = "0", editor = "", sortable = "0", hidden = "0", checkbox = "", isPrint = "1", styler = "", orderIndex = 676, operId = "", rowspan = 2 },
                                                            new t_sys_grid_column_setting() { flag = "RptSaleSummaryAndStockHorizontal", field = "item_picture", title = "图片", width = 67, align = "right", halign = "center", formatter = "", editable = "0", editor = "", sortable = "0", hidden = "1", checkbox = "", isPrint = "0", styler = "", orderIndex = 677, operId = "", rowspan = 2 }};
            //更改动态列属性
            using (var db = new EvmetorRepository())
            {
                // With no operator id, the hard-coded defaults are returned unchanged.
                if (!string.IsNullOrEmpty(CurrentOperId))
                {
                    // Loads every saved setting this operator has for this report, ordered by
                    // orderIndex, in one query rather than one per column.
                    var columnSet = db.Query<t_sys_grid_column_setting, int?>(t => t.flag == "RptSaleSummaryAndStockHorizontal" && t.operId == CurrentOperId, t => t.orderIndex, true).ToList();
                    foreach (var col in fixedColumns)
                    {
                        // Matching is by flag and exact field name. If the operator has two saved
                        // rows for one field, the first in orderIndex order wins.
                        var saved = columnSet.FirstOrDefault(e => e.flag == col.flag && e.field == col.field);
                        if (saved != null)
                        {
                            // Only width, orderIndex, hidden, isPrint and title are taken from the
                            // saved row. Formatter, alignment and span always stay at the defaults
                            // above.
                            col.width = saved.width;
                            col.orderIndex = saved.orderIndex;
                            col.hidden = saved.hidden;
                            col.isPrint = saved.isPrint;
                            col.title = saved.title;
                        }
                    }
                }
            }
            // The list is rebuilt on every call, so the overlay above never changes shared state.
            return fixedColumns;
        }




        /// <summary>
        /// 按查询条件进行销售汇总与库存汇总横向查询
        /// </summary>
        public virtual DataTable Query(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, bool isExport = false)
        {
            // Query always returns a table, not null. An empty result skips numbering, relabelling
            // and grant filtering.
            DataTable resultTab = new DataTable();

            // Only the listed keys are turned into SQL parameters by the base helper. Other
            // condition keys are read explicitly below.
            var paramList = CreateSqlParametersFromJson(conditions,  "item_no", "branch_no", "item_clsno", "item_subno", "item_rem", "item_brand", "item_barcode", "online_year", "year_no", "season_id", "supcust_no");

                if (conditions.Keys.Contains("beginDate"))
                {
                    var beginDate = conditions["beginDate"].ToObject<string>();
                    paramList.Add(new SqlParameter("@beginDate", beginDate));
                }
                else 
                {
                    // With no beginDate, the range starts one month before now. The "yyy" pattern
                    // still prints a four-digit year.
                    paramList.Add(new SqlParameter("@beginDate", DateTime.Now.AddMonths(-1).ToString("yyy-MM-dd")));
                }

                if (conditions.Keys.Contains("endDate"))
                {
                    var endDate = conditions["endDate"].ToObject<string>();
                    paramList.Add(new SqlParameter("@endDate", endDate));
                }
                else
                {
                    // With no endDate, the range ends today, so the default window is the last
                    // month.
                    paramList.Add(new SqlParameter("@endDate", DateTime.Now.ToString("yyy-MM-dd")));
                }

            if (conditions.Keys.Contains("only_validStock"))
            {
                var only_validStock = conditions["only_validStock"].ToObject<bool>();
                // The boolean only_validStock is sent as @greaterthan with the value 1 or 0. When
                // the key is absent, 0 is sent as a smallint.
                paramList.Add(new SqlParameter("@greaterthan", only_validStock ? 1 : 0));
            }
            else
            {
                paramList.Add(new SqlParameter("@greaterthan", SqlDbType.SmallInt) { Value = 0 });
            }

			// Missing session keys fall back to empty strings, or false for IsAreaLogin, before
			// they reach GrantByBranch and the grant checks below.
			string currentOperId = conditions.ContainsKey("CurrentOperId") ? conditions["CurrentOperId"].ToString() : "";
			string currentBranchNo = conditions.ContainsKey("CurrentBranchNo") ? conditions["CurrentBranchNo"].ToString() : "";
			string currentBranchTradeType = conditions.ContainsKey("CurrentBranchTradeType") ? conditions["CurrentBranchTradeType"].ToString() : "";
			bool isAreaLogin = conditions.ContainsKey("IsAreaLogin") ? Converter.Get(conditions["IsAreaLogin"], false) : false;
			string currentAreaNo = conditions.ContainsKey("CurrentAreaNo") ? conditions["CurrentAreaNo"].ToString() : "";

			// The operator row is read here so that its data_grant flag can short-circuit the
			// class and brand filtering later. It may be null when the id is unknown.
			var oper = this.Repository.t_sys_operator.Where(e => e.oper_id == currentOperId).FirstOrDefault();

			// The branch restriction is built as a string against alias "a" and column branch_no,
			// then passed to the procedure as a single parameter.
			string grantBranch = GrantByBranch("a", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin,
				currentAreaNo);
			paramList.Add(new SqlParameter("@grantBranch", grantBranch));

			var totalCount = new SqlParameter("@totalCount", -1) { Direction = ParameterDirection.Output };
			paramList.Add(totalCount);


			// Every parameter built above goes to the stored procedure in one call. The shape of
			// the result, including the per-key "_sale" and "_stock" columns, comes from the
			// procedure.
			resultTab = this.Repository.Database.SqlQueryForDatatable("pr_sale_stock_special_barcodehorizontal", CommandType.StoredProcedure, paramList.ToArray());
			if (resultTab.Rows.Count > 0)
			{
				// rn numbers rows from 1 in the order the procedure returned them. For three rows
				// it holds 1, 2 and 3.
				int rn = 1;
				resultTab.Columns.Add(new DataColumn("rn", typeof(int)));
				resultTab.Rows.OfType<DataRow>().ToList().ForEach(row => { row["rn"] = rn; rn++; });

				// Each element of "sale" is an object with key and value. The column named key
				// plus "_sale" is looked up, and elements with no such column are skipped.
				if (conditions.Keys.Contains("sale"))
				{
					var sale = conditions["sale"].ToObject<JArray>();
					if (sale != null)
					{
						sale.OfType<JToken>().ToList().ForEach(item =>
						{
							string key = item.Value<string>("key");
							string val = item.Value<string>("value");
							var i = resultTab.Columns.OfType<DataColumn>().FirstOrDefault(f => f.ColumnName == key + "_sale");
							if (i != null)
							{
								// For export, the column name stays key plus "_sale" so that
								// Export can find it by suffix, and only the caption becomes the
								// label. For display, the column itself is renamed to the label,
								// which therefore must not equal another column name in the table.
								if (isExport)
								{
									i.ColumnName = key + "_sale";
									i.Caption = val;
								}
								else
								{
									i.ColumnName = val;
									i.Caption = val;
								}
							}
						});
					}
				}

				// Same relabelling as for sale, applied to columns ending in "_stock".
				if (conditions.Keys.Contains("stock"))
				{
					var stock = conditions["stock"].ToObject<JArray>();
					if (stock != null)
					{
						stock.OfType<JToken>().ToList().ForEach(item =>
						{
							string key = item.Value<string>("key");
							string val = item.Value<string>("value");
							var i = resultTab.Columns.OfType<DataColumn>().FirstOrDefault(f => f.ColumnName == key + "_stock");
							if (i != null)
							{
								if (isExport)
								{
									i.ColumnName = key + "_stock";
									i.Caption = val;
								}
								else
								{
									i.ColumnName = val;
									i.Caption = val;
								}
							}
						});
					}
				}

				// Commits the rn values and renames so the rows are in the unchanged state before
				// any filtering or return.
				resultTab.AcceptChanges();

				// When the price_data_grant setting is "0" ("0" is also passed as the fallback),
				// no row filtering happens. This early return and the next one leave TableName
				// unset.
				if (base.SysSettingSrv.GetSystemValByVarId("price_data_grant", "0") == "0")
				{
					return resultTab;
				}
				// Operators whose own data_grant is "1" also see every row.
				if (oper != null)
				{
					if (oper.data_grant == "1")
					{
						return resultTab;
					}
				}

				IOperGrantService grantService = new OperGrantService();
				bool super = grantService.SuperGrant_flag(currentOperId);
				// Operator "1001" and operators with the super grant flag skip filtering. So does
				// an operator with no role row, because of the config check below.
				if (currentOperId != "1001" && !super)
				{
					var config = this.Repository.t_sys_oper_roles.Where(e => e.oper_id == currentOperId).FirstOrDefault();
					if (config != null)
					{
						// Grants with data_type "0" are category prefixes and those with data_type
						// "1" are brand codes. Only rows with data_grant "1" count, and values are
						// trimmed before matching.
						var clsNoGrant = (from t in this.Repository.t_sys_oper_data_grant where t.oper_id == currentOperId && t.data_type == "0" && t.data_grant == "1" select t.data_no.Trim()).ToList();
						var brandGrant = (from t in this.Repository.t_sys_oper_data_grant where t.oper_id == currentOperId && t.data_type == "1" && t.data_grant == "1" select t.data_no.Trim()).ToList();

						// Clone copies the columns, including rn and the relabelled names, but no
						// rows, so the kept rows can be re-added by value.
						DataTable resultNew = resultTab.Clone();
						foreach (DataRow row in resultTab.Rows)
						{
							// Only the first two characters of item_clsno are compared. For
							// example, "0305" is kept when "03" is granted, and a code shorter
							// than two characters throws. A row that passes either the class check
							// or the brand check is kept once.
							if (clsNoGrant.Contains(row["item_clsno"].ToString().Substring(0, 2)))
							{
								DataRow newRow = resultNew.NewRow();
								newRow = row;
								// Adding ItemArray copies the values, because a DataRow cannot
								// belong to two tables.
								resultNew.Rows.Add(newRow.ItemArray);
							}
							else if (brandGrant.Contains(row["item_brand"].ToString()))
							{
								DataRow newRow = resultNew.NewRow();
								newRow = row;
								resultNew.Rows.Add(newRow.ItemArray);
							}
						}
						// The original table is emptied and replaced by the filtered copy. An
						// operator with a role row but no matching grants gets an empty table.
						resultTab.Clear();
						resultTab = resultNew;
						resultTab.AcceptChanges();
					}
				}
			}
			// Only the filtered path and the empty path reach this line and get the table name.
			resultTab.TableName = "RptSaleSummaryAndStockHorizontal";
			return resultTab;		
        }


		/// <summary>
        /// 销售汇总与库存汇总表横向导出excel
        /// </summary>
        public bool Export(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, ref string filePath, ref string error)
		{
			// Any exception, including a missing CurrentOperId key or having no HttpContext, ends
			// in the catch below with false and the exception message.
			try
			{
				// Export mode keeps the "_sale" and "_stock" column names and puts the labels in
				// Caption, which the loops below depend on.
				var tab = Query(conditions, true);

				if (tab != null)
				{
					// item_clsno and item_brand are needed by Query for grant filtering but are
					// dropped from the file.
					if (tab.Columns.Contains("item_clsno")) { tab.Columns.Remove("item_clsno"); }
					if (tab.Columns.Contains("item_brand")) { tab.Columns.Remove("item_brand"); }
					if (tab.Columns.Contains("levels")) { tab.Columns.Remove("levels"); }

					if (tab.Rows.Count > 0)
					{
						// drs is taken before the totals row is added, so the string sums below
						// cover data rows only.
						var drs = tab.Select();
						//[price], [sale], [saleprice],[rn]不能求和,qty用decimal处理，因为decimal合计会四舍五入
						string[] filterNames = new string[] { "price", "saleprice", "rn" };

						// Totals are computed before the row is added to the table, so SUM over
						// the table does not count the totals row itself.
						DataRow summaryRow = tab.NewRow();
						//给合计赋值
						tab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
						{
							// Numeric columns other than price, saleprice and rn are summed with
							// DataTable.Compute. With no rows left, SUM yields DBNull.
							if (!filterNames.Contains(col.ColumnName) && (col.DataType == typeof(decimal) || col.DataType == typeof(int)))
							{
								string compute = string.Format("SUM({0})", col.ColumnName);
								var obj = tab.Compute(compute, "");
								summaryRow[col.ColumnName] = obj;
							}
							else if (col.Caption.Contains("bc_"))
							{
								// For columns whose caption contains "bc_", each cell is read as a
								// string and parsed as a decimal. Null or unparseable cells count
								// as 0, and the total is stored back as text, for example "3" plus
								// "2.5" gives "5.5".
								var sum = 0.00m;
								foreach (DataRow dr in drs)
								{
									var qty = (string)Converter.Get(dr[col.ColumnName],(string)null);
									sum += Converter.Get<decimal>(qty, new decimal(0));
								}
								var sumstr = sum.ToString();
								summaryRow[col.ColumnName] = sumstr;
							}
							else if (col.Caption.Contains("dc_"))
							{
								// The "dc_" columns are summed the same way as the "bc_" columns.
								var sum = 0.00m;
								foreach (DataRow dr in drs)
								{
									var qty = (string)Converter.Get(dr[col.ColumnName], (string)null);
									sum += Converter.Get<decimal>(qty, new decimal(0));
								}
								var sumstr = sum.ToString();
								summaryRow[col.ColumnName] = sumstr;
							}
							else
							{
								// Any other column is made nullable so that the totals row, which
								// leaves it empty, can be added.
								col.AllowDBNull = true;
							}
						});
						// The totals label goes in item_name, so the table must contain that
						// column.
						summaryRow["item_name"] = "合计";
						tab.Rows.Add(summaryRow);
					}
					else
					{
						// With no data rows, no file is written and the caller gets this message.
						error = "没有数据导出！";
						return false;
					}


					// Uses the indexer, so an absent CurrentOperId throws here and is reported
					// through the catch.
					string currentOperId = conditions["CurrentOperId"].ToObject<string>();
					//根据当前用户得到显示列
					var fixedColumns = GetFixedColumns(currentOperId);

					//移除掉不需要的列名
					var removeList = new List<string>();
					// Captions come from the operator's column settings, matched
					// case-insensitively. Columns with no setting, such as the per-key ones, keep
					// the captions set by Query.
					tab.Columns.OfType<DataColumn>().ToList().ForEach(c =>
					{
						var fieldName = fixedColumns.Where(fc => string.Equals(fc.field, c.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
						if (fieldName != null)
						{
							//修改列名为配置表中的标题名
							c.Caption = fieldName.title;
							// Columns the operator has hidden, including item_picture by default,
							// are collected here and dropped after the loop.
							if (fieldName.hidden == "1")
							{
								//如果为不可见则移除
								removeList.Add(c.ColumnName);
							}
						}
					});

					//移除掉不需要的列名
					foreach (string remove in removeList)
					{
						// Each name in the list came from the table just above, so every removal
						// finds its column.
						tab.Columns.Remove(remove);
					}

					// rn is moved to the first position and given a row-number caption.
					if (tab.Columns.Contains("rn")) { tab.Columns["rn"].Caption = "行号"; tab.Columns["rn"].SetOrdinal(0); }

					//判断是否是2003版型，07版以上行数有100万行。但是为了兼容07以下版本限制6万5行，否则抛异常
					bool isVersion2 = tab.Rows.Count >= 65535;

					string reportName = conditions.ContainsKey("reportName") ? conditions["reportName"].ToObject<string>() : "report";
					// Only the last path segment of reportName is kept, so "a\\b\\sales" becomes
					// "sales". A null name becomes empty.
					reportName = System.IO.Path.GetFileName(reportName ?? string.Empty);

					//绝对路径
					string filename = string.Empty;

					string extension = "xls";
					if (isVersion2)
					{
						extension = "xlsx";
					}

					// Produces names like "sales_yyyy-MM-dd_HHmmss.xls". Two exports with the same
					// name in the same second target the same path.
					filename += string.Format("{0}_{1}." + extension, reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"));

					// MapPath needs a live HTTP request. When the folder is first created,
					// IIS_IUSRS gets Modify through an inherit-only rule for child containers.
					var folderPath = System.Web.HttpContext.Current.Server.MapPath("~/ExportFiles");
					if (!System.IO.Directory.Exists(folderPath))
					{
						DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(folderPath);
						System.Security.AccessControl.DirectorySecurity dSecurity = new System.Security.AccessControl.DirectorySecurity();
						dSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
						dInfo.SetAccessControl(dSecurity);
					}
					filePath = System.IO.Path.Combine(folderPath, filename);

					// The loop also visits the totals row, whose per-key cells hold text sums that
					// parse the same way.
					foreach (DataRow row in tab.Rows)
					{
						foreach (DataColumn col in tab.Columns)
						{
							if (col.ColumnName.Contains("_stock") || col.ColumnName.Contains("_sale"))
							{
								// stock_sale_per also contains "_sale" but is a ratio, so it is
								// excluded from rounding.
								if (col.ColumnName != "stock_sale_per" && row[col] != null && row[col] != DBNull.Value)
								{
									// The "#" format rounds to a whole number with no separators.
									// For example, 12.6 becomes "13" and 0 becomes an empty
									// string. Parsing uses the current culture.
									row[col] = decimal.Parse(row[col].ToString()).ToString("#");
								}
							}
						}
					}

					// The field list comes from all fixed columns, hidden ones included, in lower
					// case, and ends with "rn".
					string[] exportedFields = fixedColumns
						.Where(t => !string.IsNullOrWhiteSpace(t.field))
						.Select(c => c.field.ToLower())
						.Concat(new string[] { "rn" }) // `rn` is a manually added field
						.ToArray();

					// isVersion2 selects the xlsx format in the helper. Any failure message comes
					// back through error.
					bool result = ExcelHelper.SizeHorizontalExport(isVersion2, filePath, exportedFields, tab, ref error);
					if (result)
					{
						// On success filePath becomes the site-relative "ExportFiles/name". On
						// failure it keeps the absolute path built above.
						filePath = $"ExportFiles/{filename}";
					}

					//返回文件路径
					return result;
				}
				else
				{
					// Query never returns null, so this branch is reached only if that changes.
					error = "没有数据导出！";
					return false;
				}
			}
			catch (Exception e)
			{
				// The exception is logged, and its message becomes the error text for the caller.
				Logger.Error(e);
				error = e.Message;
				return false;
			}
		}
    }
}
