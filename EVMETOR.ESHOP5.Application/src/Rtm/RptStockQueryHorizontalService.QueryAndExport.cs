/*
 * Builds a horizontal stock report with one row per item, branch, colour and size, and prepares
 * its grid headers and Excel export. Query turns request conditions, operator rights and system
 * settings into a T-SQL text. The stored procedure pr_stock_horizontal runs that text, and Query
 * then numbers the rows, renames columns, drops price columns and may filter rows by data grants.
 * GetFixedColumns and GetColumns build a two-row grid header: fixed columns trimmed by price
 * rights and overridden by the operator's saved settings, then one column per size name. Export
 * calls Query, appends a totals row and writes an .xls/.xlsx file or a zipped .xlsx, depending on
 * a system setting.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;
using System.IO;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptStockQueryHorizontalService : BaseGridAppService
    {
        /// <summary>
        /// Set once in the constructor from the system settings.
        /// </summary>
        int _queryDayRange = 0;
        public RptStockQueryHorizontalService()
            : base()
        {
            // Query and Export depend on _grantSrv and _sysSetSrv, which are created here, so
            // every instance has them before any query runs.
            _queryDayRange = SysSettingSrv.ReportQueryDayRange();
            _grantSrv = new OperGrantService();
            _sysSetSrv = new SysSettingService();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a T-SQL string literal, for
        /// example O'Neil becomes O''Neil; null is returned unchanged. The characters % and _ are
        /// left as they are, so inside the LIKE patterns below they still act as wildcards.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Requires the keys CurrentBranchNo, CurrentOperId and IsAreaLogin, and also CurrentAreaNo
        /// for operators other than 1001 without super grant; a missing key throws
        /// KeyNotFoundException from the dictionary indexer. Returns the table from
        /// pr_stock_horizontal, which may be empty and then has no rn column.
        /// </summary>
        public virtual DataTable Query(Dictionary<string, JToken> conditions)
        {
            // These flags stay as the strings "0" or "1" because they are pasted straight into the
            // CASE branches of the SQL text below.
            string want_stock = "0"; string want_price_stock = "0";
            string currbranch_no = conditions["CurrentBranchNo"].ToString();
            string currloginOperId = conditions["CurrentOperId"].ToString();
            // Convert.ToBoolean accepts only "True" or "False" in any case; other text throws
            // FormatException before any SQL is built.
            bool flag = Convert.ToBoolean(conditions["IsAreaLogin"].ToString());
            string IsAreaLogin = flag ? "1" : "0";

            #region RightSplit
            OperGrantService operGrantSrv = new OperGrantService();
            bool costflag = operGrantSrv.HasStockRight(currloginOperId);//判断是否拥有查看库存数量的权限
            bool otherflag = operGrantSrv.HasOtherStockRight(currloginOperId);   //是否拥有查看库存 库存数量 的权限
            if (costflag)
            {
                want_stock = "1";
            }
            if (otherflag)
            {
                want_price_stock = "1";
            }
            #endregion
            // This operator row is read only at the end, to decide whether its data_grant of "1"
            // lets it skip row filtering; it is null when the id is unknown.
            t_sys_operator c = Repository.t_sys_operator.Where(e => e.oper_id == currloginOperId).FirstOrDefault();
            StringBuilder resultText = new StringBuilder();
            // The SQL template has a {0} slot that string.Format fills with the WHERE fragments,
            // so it must contain no other braces. Rows group by item, branch, colour, size, class
            // and brand, and other columns use MAX. Stock rows join on the first four characters
            // of their branch, so sub-branch stock adds into the four-character price branch. For
            // operator 1001 stock_qty is the real sum. For an area login it depends on want_stock.
            // Otherwise the operator's own branch prefix needs want_stock and other branches need
            // want_price_stock, and quantities are counted as 0 when the flag is "0".
            resultText.Append(@"SELECT  MAX(info.item_subno) AS item_subno ,
                                barcode.item_no ,
                                MAX(info.item_name) AS item_name ,
                                barcode.size_id ,
                                bp.branch_no ,
                                MAX(branch.branch_name) AS branch_name ,
                                info.item_clsno ,
                                item_clsname = MAX(dbo.fn_get_cls_name(info.item_clsno)) ,
                                info.item_brand ,
                                MAX(code.color_name) AS color_name ,
                                barcode.color_id ,
                                MAX(LTRIM(RTRIM(ISNULL(size.size_name, '未定义')))) AS size_name ,
                                CONVERT(VARCHAR(15), MAX(info.newprod_tiem), 23) as newprod_tiem ,
                                MAX(info.year_no) AS year_no ,
                                MAX(sn.season_name) AS season_name ,
                                isnull(SUM(case when '" + EscapeSqlValue(currloginOperId) + @"' <> '1001' then
                                        case '" + IsAreaLogin + @"'
                                        when '1'   --不分是否是区域经理还是自营店用户 都必须判断是否有查看库存数量权限
                                        then
                                        --库存数量(1001和操作员)             
                                        case '" + want_stock + @"'  when '1' then stock.stock_qty 
                                                                when '0' then 0 end 
                        
                                        when '0'  --库存数量和其它库存数量权限 (总部操作员，1001不控制，有所有的权限)
                                        then   
                                        --库存数量(1001和操作员) (其它用户 自营店)   
                                 
                                             case when left(branch.branch_no,4) = '" + EscapeSqlValue(currbranch_no) + @"'
                                             then  case '" + want_stock + @"'  when '1' then stock.stock_qty 
                                                                when '0' then 0 end 
                                             else   case '" + want_price_stock + @"' when '1' then stock.stock_qty 
                                                                when '0' then 0 end 
                                             end
                                        end
                                        else stock.stock_qty
                                    end),0) AS stock_qty ,
                                MAX(ISNULL(bp.cost_price, 0.00)) AS price ,
                                MAX(ISNULL(bp.sale_price, 0.00)) AS sale_price ,
                                MAX(ISNULL(bp.base_price, 0.00)) AS base_price ,
                                item_picture = MAX(info.item_picture)
                        FROM    t_pc_branch_price bp 
                                left join t_bd_item_barcode barcode  on bp.item_no = barcode.item_no 
                                left JOIN t_im_barcode_stock stock ON stock.item_barcode = barcode.item_barcode and stock.item_no = barcode.item_no and bp.branch_no = left(stock.branch_no,4)
                                INNER JOIN t_bd_item_info info ON info.item_no = RTRIM(barcode.item_no)
                                LEFT JOIN t_bd_branch_info branch ON branch.branch_no = bp.branch_no
                                LEFT JOIN t_bd_color_code code ON barcode.color_id = code.color_id
                                LEFT JOIN t_bd_size_code size ON size.size_id = barcode.size_id
                                LEFT JOIN t_bd_season_code sn ON sn.season_id = info.season_no
                        WHERE   1=1 and info.item_stock = '1' {0}
                        GROUP BY barcode.item_no ,
                                bp.branch_no ,
                                barcode.color_id ,
                                barcode.size_id ,
                                info.item_clsno ,
                                info.item_brand");

            // Fields returned here get no trailing %, so their LIKE matches the whole value; every
            // other text filter below gets a trailing % and matches by prefix. For example,
            // item_no 'A12' becomes LIKE 'A12%' unless item_no is in this list.
            List<string> QueryFields = GetExactQueryFields(conditions);
            StringBuilder parames = new StringBuilder();
            // Each optional filter is added only when its key exists and its trimmed value is not
            // empty, so absent or blank conditions do not narrow the result.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())) {
                string val = conditions["supcust_no"].ToObject<string>().Trim();
                parames.AppendFormat(" AND info.main_supcust LIKE '{0}'", EscapeSqlValue(val) + (QueryFields.Contains("supcust_no")?"":"%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND bp.branch_no LIKE '{0}'", EscapeSqlValue(conditions["branch_no"].ToObject<string>().Trim()) + (QueryFields.Contains("branch_no") ? "" : "%"));
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND ( bp.item_no LIKE '{0}'  )", EscapeSqlValue(conditions["item_no"].ToObject<string>().Trim()) + (QueryFields.Contains("item_no") ? "" : "%"));
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND info.item_subno LIKE '{0}'", EscapeSqlValue(conditions["item_subno"].ToObject<string>().Trim()) + (QueryFields.Contains("item_subno") ? "" : "%"));
            // When this setting is "1", class and brand accept several prefixes separated by
            // semicolons, joined by OR. For example "01;02" becomes ( info.item_clsno like '01%'
            // or info.item_clsno like '02%').
            string stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (stock_quey_many_sel == "1")
                {
                    string conStr = conditions["item_clsno"].ToObject<string>().Trim();
                    string[] classLimit = conStr.Split(';');
                    string condd = "";
                    // Split always returns at least one element, so the group in parentheses is
                    // never empty. A trailing semicolon yields an empty segment whose pattern is
                    // just %, which matches every class.
                    if (classLimit != null && classLimit.Length > 0)
                    {
                        for (int i = 0; i < classLimit.Length; i++)
                        {
                            if (i == 0)
                            {
                                condd = condd + " info.item_clsno like '" + EscapeSqlValue(classLimit[i]) + "%'";
                            }
                            else
                            {
                                condd = condd + "  or info.item_clsno like '" + EscapeSqlValue(classLimit[i]) + "%'";
                            }
                        }
                    }
                    parames.Append(" AND ( " + condd + ") ");
                }
                else
                {
                    parames.Append(" AND info.item_clsno LIKE '" + EscapeSqlValue(conditions["item_clsno"].ToObject<string>().Trim()) + (QueryFields.Contains("item_clsno") ? "" : "%") + "'");
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Multi-select takes priority. Only when it is off and brand_one_level_6bit is "1"
                // does the brand filter use exact equality instead of LIKE.
                string brandOneLevel6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    string conStr = conditions["item_brand"].ToObject<string>().Trim();
                    string[] brandLimit = conStr.Split(';');
                    string condd = "";
                    if (brandLimit != null && brandLimit.Length > 0)
                    {
                        for (int i = 0; i < brandLimit.Length; i++)
                        {
                            if (i == 0)
                            {
                                // Brand prefixes follow the same OR rule as class prefixes above,
                                // so an empty segment again matches every brand.
                                condd = condd + " info.item_brand like '" + EscapeSqlValue(brandLimit[i]) + "%'";
                            }
                            else
                            {
                                condd = condd + "  or info.item_brand like '" + EscapeSqlValue(brandLimit[i]) + "%'";
                            }
                        }
                    }
                    parames.Append(" AND ( " + condd + ") ");
                }
                else if (brandOneLevel6bit == "1")
                {
                    parames.Append(" AND info.item_brand = '" + EscapeSqlValue(conditions["item_brand"].ToObject<string>().Trim()) + "'");
                }
                else
                {
                    parames.Append(" AND info.item_brand LIKE '" + EscapeSqlValue(conditions["item_brand"].ToObject<string>().Trim()) + (QueryFields.Contains("item_brand") ? "" : "%") + "'");
                }
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND info.item_rem LIKE '{0}'", EscapeSqlValue(conditions["item_rem"].ToObject<string>().Trim()) + (QueryFields.Contains("item_rem") ? "" : "%"));

            // Only an explicit false excludes branch price rows with sale_flag 2. A missing key or
            // true leaves them in, and a null sale_flag counts as 0.
            if (conditions.ContainsKey("obsolete_item") && !conditions["obsolete_item"].ToObject<bool>())   //false 排除散销库存
            {
                parames.Append(" AND isnull(bp.sale_flag,0) <> 2");
            }
            
            // Barcode, colour, year and online date always use prefix matching whatever the
            // exact-field list says, while season compares by equality.
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND  (barcode.item_barcode like '{0}')", EscapeSqlValue(conditions["item_barcode"].ToObject<string>().Trim()) + "%" );
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND  (barcode.color_id like '{0}')", EscapeSqlValue(conditions["color_id"].ToObject<string>().Trim()) + "%" );
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND  (info.year_no like '{0}')", EscapeSqlValue(conditions["year_no"].ToObject<string>().Trim()) + "%");
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND  (info.season_no = '{0}')", EscapeSqlValue(conditions["season_id"].ToObject<string>().Trim()));
            // CONVERT style 23 gives yyyy-mm-dd text, so a four-digit year matches the whole year
            // and a year-month value matches that month.
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                parames.AppendFormat(" AND  (CONVERT(VARCHAR(15), info.newprod_tiem, 23) like '{0}')", EscapeSqlValue(conditions["online_year"].ToObject<string>().Trim()) + "%");
            // Branch scope is applied only to operators other than 1001 that lack super grant.
            // Area logins are limited to the granted store list unless Look_Other_Stock is "1".
            // Head office 0000 sees branches under header 0000 that are not trade_type 1. A branch
            // header sees its branches, plus itself when it is trade_type 1. Any other branch sees
            // its own prefix, or with Look_Other_Stock the branches that share its header.
            bool IsSuperGrant = _grantSrv.SuperGrant_flag(currloginOperId);
            bool look_other = SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1";
            if (currloginOperId != "1001" && !IsSuperGrant)
            {
                // The returned text is pasted inside IN(...), so it has to be a list of quoted,
                // comma-separated branch numbers.
                string store = GetGrantBranch(currloginOperId, currbranch_no, flag, conditions["CurrentAreaNo"].ToString(), true);
                if (flag)   //区域经理
                {
                    // Without Look_Other_Stock the area manager keeps the header and trade_type
                    // limits and is also restricted to the granted stores.
                    if (look_other == false)
                    {
                        parames.Append(" AND branch.branch_no IN(" + store + ") and branch.branch_header='0000' and branch.trade_type!='1' ");
                    }
                    else
                    {
                        parames.Append("  and branch.branch_header='0000' and branch.trade_type!='1'  ");
                    }
                }
                else
                {
                    if (currbranch_no == "0000")
                    {
                        parames.Append("  and branch.branch_header='0000' and branch.trade_type!='1'  ");
                    }
                    else
                    {
                        if (IsBranchHeader(currbranch_no))
                        {
                            // The subquery picks every branch whose header is the current branch,
                            // plus the current branch itself when it is trade_type 1.
                            parames.Append(" and branch.branch_no in (select branch_no from t_bd_branch_info where branch_header='" + EscapeSqlValue(currbranch_no) + "' or ( trade_type='1' and branch_no='" + EscapeSqlValue(currbranch_no) + "')) ");
                        }
                        else
                        {
                            if (look_other)
                            {
                                // With Look_Other_Stock a plain branch sees two groups. If its
                                // header is 0000, it sees every non-0000 branch that is not
                                // trade_type 1. It also sees every branch that shares its header
                                // and is not trade_type 1.
                                parames.Append(@" and (('0000'=(select branch_header from t_bd_branch_info where branch_no='" + EscapeSqlValue(currbranch_no) + @"') and branch.branch_no!='0000' and branch.trade_type!='1' ) or (branch.trade_type!='1' and branch.branch_header=(select branch_header from t_bd_branch_info where branch_no='" + EscapeSqlValue(currbranch_no) + @"')))");
                            }
                            else
                            {
                                // Without Look_Other_Stock a plain branch sees only branch numbers
                                // that start with its own number.
                                parames.Append(" and branch.branch_no like '" + EscapeSqlValue(currbranch_no) + "%' ");
                            }

                        }
                    }
                }
            }
            // The finished statement is passed as the value of @sql1, not run here, so the
            // procedure receives the whole SELECT as text.
            var sqlWhere = string.Format(resultText.ToString(), parames.ToString());

            
            DataTable resultTab = new DataTable();


            IList<SqlParameter> para = new List<SqlParameter>();
            para.Add(new SqlParameter("@sql1", sqlWhere));
            // Only an explicit true sends @only_validStock as 1; otherwise a BigInt parameter is
            // added without a value.
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                para.Add(new SqlParameter("@only_validStock", 1));
            }
            else
            {
                para.Add(new SqlParameter("@only_validStock", SqlDbType.BigInt));
            }
          
            SqlParameter total = new SqlParameter("@totalCount", -1);
            total.Direction = ParameterDirection.Output;
            para.Add(total);
            resultTab = Repository.Database.SqlQueryForDatatable("pr_stock_horizontal", System.Data.CommandType.StoredProcedure, para.ToArray());
            // All post-processing runs only when rows came back, so an empty result keeps the
            // procedure's columns unchanged.
            if (resultTab.Rows.Count > 0)
            {
                // Row numbers start at 1 and follow the order in which the procedure returned the
                // rows.
                int rn = 1;
                resultTab.Columns.Add(new DataColumn("rn", typeof(int)));
                resultTab.Rows.OfType<DataRow>().ToList().ForEach(row =>
                {
                    row["rn"] = rn;
                    rn++;
                });
                // alias is a JSON array of {key, value} objects, and each result column named key
                // is renamed to value; keys with no matching column are ignored. The filtering
                // further down still reads item_clsno, item_brand and rn by name, so those must
                // keep their names. Export removes alias before calling, so exports always see the
                // raw names.
                if (conditions.Keys.Contains("alias"))
                {
                    var cols = conditions["alias"].ToObject<JArray>();
                    if (cols != null)
                    {
                        cols.OfType<JToken>().ToList()
                        .ForEach(item =>
                        {
                            var key = item.Value<string>("key");
                            var value = item.Value<string>("value");
                            var dc = resultTab.Columns.OfType<DataColumn>().FirstOrDefault(f => f.ColumnName == key);
                            if (dc != null) dc.ColumnName = value;
                        });
                    }
                }
                // Price visibility for every operator but 1001. price and sumamt need the cost
                // price right or the general price right. The sale columns need the sale price
                // right or the general right, and the base price columns need the base price right
                // or the general right. The whole pass is skipped when all three specific rights
                // are held.
                var ks = operGrantSrv.GetPriceRights(currloginOperId);
                var hasRight = ks.Contains(PriceGrantType.PRICE_GRANT);//价格
                var optTypeRight = ks.Contains(PriceGrantType.OPTIMAL_TYPE_GRANT);//采购方式
                var costPriceRight = ks.Contains(PriceGrantType.COST_PRICE_GRANT);//成本价
                var salePriceRight = ks.Contains(PriceGrantType.SALE_PRICE_GRANT);//销售价
                var basePriceRight = ks.Contains(PriceGrantType.BASE_PRICE_GRANT);//批发价
                if (currloginOperId != "1001")
                {
                    if (!costPriceRight || !basePriceRight || !salePriceRight)
                    {
                        // ToList takes a copy of the column collection, so removing columns inside
                        // the loop does not disturb enumeration.
                        resultTab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
                        {
                            if (!costPriceRight && !hasRight)
                            {
                                if (col.ColumnName == "price" || col.ColumnName == "sumamt")
                                {
                                    var ds = new DataColumn();
                                    ds = col;
                                    ds.DefaultValue = 0;
                                    resultTab.Columns.Remove(col);
                                }
                            }

                            if (col.ColumnName == "sale_price" || col.ColumnName == "saleprice" || col.ColumnName == "sumsaleamt")
                            {
                                if (!salePriceRight  && !hasRight)
                                {
                                    var ds = new DataColumn();
                                    ds = col;
                                    ds.DefaultValue = 0;
                                    resultTab.Columns.Remove(col);
                                }
                            }
                            if (col.ColumnName == "base_price" || col.ColumnName == "baseprice" || col.ColumnName == "sumbaseamt")
                            {
                                if (!basePriceRight  && !hasRight)
                                {
                                    var ds = new DataColumn();
                                    ds = col;
                                    ds.DefaultValue = 0;
                                    resultTab.Columns.Remove(col);
                                }
                            }

                        });
                    }
                }
                // Commits the row numbers and other edits so the table is returned with no pending
                // changes.
                resultTab.AcceptChanges();
                // Row-level data grants apply only when price_data_grant is anything other than
                // "0"; with the default "0" all rows are returned.
                if (SysSettingSrv.GetSystemValByVarId("price_data_grant", "0") == "0")
                {
                    return resultTab;
                }

                // An operator whose own data_grant is "1" sees every row even when data grants are
                // on.
                if (c != null && c.data_grant == "1")
                {
                    return resultTab;
                }

                // Operators 1001 and super-grant operators skip filtering, and so does any
                // operator with no row in t_sys_oper_roles. A row is kept when the first two
                // characters of its class are in the operator's data_type "0" grants, or its brand
                // is in the data_type "1" grants. A class shorter than two characters makes
                // Substring throw.
                if (currloginOperId != "1001" && !IsSuperGrant)
                {
                    var roles = Repository.t_sys_oper_roles.FirstOrDefault(e => e.oper_id == currloginOperId);
                    if (roles != null)
                    {
                        var val = Repository.t_sys_oper_data_grant.Where(e => e.oper_id == currloginOperId && e.data_type == "0" && e.data_grant == "1").Select(t => t.data_no.Trim()).ToList();
                        var vab1 = Repository.t_sys_oper_data_grant.Where(e => e.oper_id == currloginOperId && e.data_type == "1" && e.data_grant == "1").Select(t => t.data_no.Trim()).ToList();
                        // Clone copies only the schema, so re0Tab starts empty with the same
                        // columns, including rn.
                        var re0Tab = resultTab.Clone();
                        int index = 1;
                        foreach (DataRow va in resultTab.Rows)
                        {
                            if (val.Contains(va["item_clsno"].ToString().Substring(0, 2)))
                            {
                                // rn is written into the source row, and its ItemArray, holding
                                // the new sequence number, is then copied into the filtered table.
                                // Kept rows are renumbered 1, 2, 3 with no gaps.
                                var re0 = re0Tab.NewRow(); re0 = va; re0["rn"] = index;
                                re0Tab.Rows.Add(re0.ItemArray);
                                index++;
                            }
                            else if (vab1.Contains(va["item_brand"].ToString()))
                            {
                                var re0 = re0Tab.NewRow(); re0 = va; re0["rn"] = index;
                                re0Tab.Rows.Add(re0.ItemArray);
                                index++;
                            }
                        }
                        // The filtered copy replaces the result, so callers only ever see granted
                        // rows in the new numbering.
                        resultTab.Clear();
                        resultTab = re0Tab;
                        resultTab.AcceptChanges();
                    }
                }

            }

            // Reached with an empty table when the procedure returned nothing, or with the
            // processed table when row filtering ran.
            return resultTab;
        }
        /// <summary>
        /// Fixed header cells for grid RptStockQueryHorizontal, in display order. Cells with
        /// rowspan 2 span both header rows. The cell with an empty field and title 尺码库存 is the
        /// group header whose colspan GetColumns fills in. Fields such as sumqty, saleprice and
        /// sumamt do not appear in Query's SELECT; they line up only with columns of the same name
        /// in the procedure's result.
        /// </summary>
        private List<t_sys_grid_column_setting> GetFixedColumns(string CurrentOperId)
        {
            List<t_sys_grid_column_setting> rtnCols = new List<t_sys_grid_column_setting>(){
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="branch_no",title="分店编码",width=80,align="left",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",orderIndex=0,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="branch_name",title="分店名称",width=100,align="left",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",orderIndex=1,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="item_no",title="款号",width=120,align="left",halign="center",formatter="itemNo",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",orderIndex=2,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="item_name",title="品名",width=150,align="left",halign="center",formatter="sheetNo",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",orderIndex=3,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="item_subno",title="自编码",width=120,align="left",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",orderIndex=4,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="item_clsno",title="类别编码",width=80,align="left",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",orderIndex=4,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="item_clsname",title="类别名称",width=80,align="left",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",orderIndex=4,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="newprod_tiem",title="上市时间",width=80,align="right",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=4,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="year_no",title="年份",width=60,align="right",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=4,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="season_name",title="季节 ",width=60,align="right",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=4,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="color_name",title="花色",width=60,align="left",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",orderIndex=5,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="",title="尺码库存",width=300,align="left",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="0",checkbox="0",isPrint="1",styler="",operId="",colspan=1},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="sumqty",title="库存总量",width=65,align="right",halign="center",formatter="qty",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="price",title="单价",width=65,align="right",halign="center",formatter="price",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="sumamt",title="金额",width=65,align="right",halign="center",formatter="amount",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="saleprice",title="销售单价",width=65,align="right",halign="center",formatter="price",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="sumsaleamt",title="销售金额",width=65,align="right",halign="center",formatter="amount",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="baseprice",title="批发价",width=65,align="right",halign="center",formatter="price",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="sumbaseamt",title="批发金额",width=65,align="right",halign="center",formatter="amount",editable="0",editor="",sortable="0",hidden="0",checkbox="",isPrint="1",styler="",orderIndex=666,operId="",rowspan=2},
                new t_sys_grid_column_setting(){flag="RptStockQueryHorizontal",field="item_picture",title="图片",width=999,align="right",halign="center",formatter="",editable="0",editor="",sortable="0",hidden="1",checkbox="",isPrint="0",styler="",orderIndex=666,operId="",rowspan=2}
            
            };

            // Price columns are removed from the header by rights. price and sumamt stay with the
            // general price right or OPTIMAL_TYPE_GRANT. The sale columns stay with the general
            // right or the sale price right, and the base columns with the general right or the
            // base price right.
            OperGrantService operGrantSrv = new OperGrantService();
            var ks = operGrantSrv.GetPriceRights(CurrentOperId);
            var cpflag = ks.Contains(PriceGrantType.OPTIMAL_TYPE_GRANT);
            var bpflag = ks.Contains(PriceGrantType.BASE_PRICE_GRANT);//批发价
            var spflag = ks.Contains(PriceGrantType.SALE_PRICE_GRANT);//销售价
            var hasRight = ks.Contains(PriceGrantType.PRICE_GRANT);//价格
            if (!hasRight && !cpflag)
            {
                rtnCols.RemoveAll(a => a.field == "price" || a.field == "sumamt" );
            }
            if (!hasRight && !spflag)
            {
                rtnCols.RemoveAll(a => a.field == "sale_price" || a.field == "saleprice" || a.field == "sumsaleamt");
            }
            if (!hasRight && !bpflag)
            {
                rtnCols.RemoveAll(a => a.field == "base_price" || a.field == "baseprice" || a.field == "sumbaseamt");
            }

            // Saved settings for this operator override width, order, hidden, print flag and title
            // of fixed cells with the same field. Saved rows for other fields are ignored, and
            // removed price cells cannot come back. With an empty operator id the defaults are
            // returned.
            EvmetorRepository dbContext = new EvmetorRepository();
            try
            {
                if (!string.IsNullOrEmpty(CurrentOperId))
                {
                    var cols = dbContext.Query<t_sys_grid_column_setting, int?>(t => t.flag == "RptStockQueryHorizontal" && t.operId == CurrentOperId, t => t.orderIndex, true).ToList();
                    foreach (var col in rtnCols)
                    {
                        var find = cols.FirstOrDefault(e => e.flag == col.flag && e.field == col.field);
                        if (find != null)
                        {
                            col.width = find.width;
                            col.orderIndex = find.orderIndex;
                            col.hidden = find.hidden;
                            col.isPrint = find.isPrint;
                            col.title = find.title;
  
                        }
                    }
                }
            }
            finally
            {
                // The repository is disposed in finally, so it is released even when the settings
                // query throws.
                if (dbContext != null)
                {
                    dbContext.Dispose();
                }
            }

            return rtnCols;
        }

        /// <summary>
        /// Returns two header rows: the fixed cells, then one cell per distinct size name found on
        /// any barcode, ordered by sort_no then size_id. With full price rights the group header is
        /// at index 11, so size cells get fields bc_11, bc_12 and onward, and orderIndex values to
        /// match.
        /// </summary>
        public List<t_sys_grid_column_setting[]> GetColumns(string CurrentOperId)
        {
            List<t_sys_grid_column_setting> rtnCols = GetFixedColumns(CurrentOperId);

            var sizeset_sql = @"SELECT distinct barcode.size_id,isnull(size.size_name,'未定义') size_name,isnull(sort_no,0) sort_no
										FROM dbo.t_bd_item_barcode barcode
										left join t_bd_size_code size on barcode.size_id = size.size_id										
										order by isnull(sort_no,0) asc,barcode.size_id asc";

            List<t_sys_grid_column_setting> rtnCols1 = new List<t_sys_grid_column_setting>();

            DataTable sizesetTab = Repository.Database.SqlQueryForDatatable(sizeset_sql, CommandType.Text, null);
            // Titles can be overwritten from saved settings in GetFixedColumns, so this match
            // relies on the group header keeping its title 尺码库存. If none matches, the index is -1
            // and the indexing after the loop throws.
            var sizeIndex = rtnCols.FindIndex(c => string.IsNullOrEmpty(c.field) && c.title.Equals("尺码库存"));

            if (sizesetTab.Rows.Count > 0)
            {
                // A DB config value of 1 selects the qtyiszeroshowempty formatter for size cells
                // instead of qty.
                bool IsZeroShowEmpty = ConfigManager.GetDBConfig<int>("RptQty_IsZero_ShowEmpty", 0) == 1; 
                List<string> fixedFields = rtnCols.Select(c => c.field).ToList();
                int sbeginNum = sizeIndex;
                foreach (DataRow dr in sizesetTab.Select())
                {
                    string size_name = dr["size_name"].ToString().Trim();
                    string sbegin = "bc_";
                    // A size name is skipped when its lowercase form equals a fixed field, or when
                    // it appears anywhere inside the price field list; for example, a size named
                    // amt is dropped because it is a substring of sumamt.
                    if (fixedFields.IndexOf(size_name.ToLower()) == -1
                        && !("price|sumamt|sale_price|saleprice|sumsaleamt|base_price|baseprice|sumbaseamt".Contains(size_name))
                        )
                    {
                            var rtnCols2 = new t_sys_grid_column_setting()
                            {
                                flag = "RptStockQueryHorizontal",
                                field = sbegin + sbeginNum,
                                title = size_name,
                                width = 49,
                                align = "right",
                                halign = "center",
                                formatter = IsZeroShowEmpty ? "qtyiszeroshowempty" : "qty",
                                editable = "0",
                                editor = "",
                                sortable = "0",
                                hidden = "0",
                                checkbox = "0",
                                isPrint = "1",
                                styler = "",
                                orderIndex = sbeginNum,
                                operId = "alias"
                            };

                            // The counter advances only for accepted sizes, so generated field
                            // numbers stay consecutive after skipped names.
                            sbeginNum++;
                            rtnCols1.Add(rtnCols2);
                      
                    }

                }
            }
            // The group header spans every generated size cell at 49 pixels each; with no sizes
            // both colspan and width become 0.
            rtnCols[sizeIndex].colspan = rtnCols1.Count;
            rtnCols[sizeIndex].width = rtnCols1.Count * 49;
            List<t_sys_grid_column_setting[]> rtnCol = new List<t_sys_grid_column_setting[]>() { rtnCols.ToArray(), rtnCols1.ToArray() };
            return rtnCol;
        }


        /// <summary>
        /// On success filePath gets the export path relative to the site and the method returns
        /// true. It returns false with error set when there are no rows or SizeHorizontalExport
        /// fails, and any exception is logged and turned into false with its message.
        /// </summary>
        public bool Export(Dictionary<string, JToken> conditions, ref string filePath, ref string error)
        {
            try
            {
                // Removes alias from the caller's dictionary so Query returns raw column names
                // that match the fixed field names used for captions below.
                conditions.Remove("alias");
                DataTable tab = Query(conditions);
                if (tab != null)
                {
                    if (tab.Rows.Count > 0)
                    {
                        // item_brand is dropped before totals, so it neither gets summed nor
                        // reaches the file.
                        tab.Columns.Remove("item_brand");
                        // Columns listed here are descriptive and left empty in the totals row.
                        // Every other column, including each size column, is summed with
                        // DataTable.Compute, and a column whose type Compute cannot sum makes it
                        // throw into the catch below.
                        string[] filterNames = new string[] { "item_no", "item_subno", "item_name", "item_clsno", "item_clsname","item_brand", "branch_no", "branch_name", "color_name", "color_id", "newprod_tiem", "year_no", "season_name", "price", "saleprice", "rn", "item_picture", "baseprice" };
                        DataRow summaryRow = tab.NewRow();
                        tab.Columns.OfType<DataColumn>().ToList().ForEach(col =>
                        {
                            if (filterNames.Contains(col.ColumnName))
                            {
                                // Allowing nulls lets the totals row leave these descriptive cells
                                // empty.
                                col.AllowDBNull = true;
                                return;
                            }
                            var query = string.Format("SUM([{0}])", col.ColumnName);
                            summaryRow[col.ColumnName] = tab.Compute(query, "");
                        });
                        // The totals row is labelled in item_name, so that column has to exist in
                        // the result.
                        summaryRow["item_name"] = "合计";
                        tab.Rows.Add(summaryRow);
                    }
                    else
                    {
                        error = "没有数据导出！";
                        return false;
                    }
                    // Mode "0" keeps the data column names, sets their captions and writes through
                    // SizeHorizontalExport. Any other mode renames the columns to their titles,
                    // drops hidden ones and writes a zipped .xlsx.
                    if (_sysSetSrv.GetSystemValByVarId("barcode_export_mode", "0") == "0")
                    {
                        List<t_sys_grid_column_setting> fixedColumns = GetFixedColumns(conditions["CurrentOperId"].ToString());
                        tab.Columns.OfType<DataColumn>().ToList().ForEach(c =>
                        {
                            // Matching ignores case, and SingleOrDefault would throw if two fixed
                            // cells shared a field name in that comparison.
                            var fixedColumn = fixedColumns.Where(fc => string.Equals(fc.field, c.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                            if (fixedColumn != null)
                            {
                                c.Caption = fixedColumn.title;
                            }
                        });

                        if (tab.Columns.Contains("rn"))
                        {
                            tab.Columns["rn"].Caption = "行号";
                            tab.Columns["rn"].SetOrdinal(0);
                        }
                        if (tab.Columns.Contains("item_picture")){
                            tab.Columns.Remove("item_picture");
                        }
                            // The legacy .xls format holds 65,536 rows per sheet including the
                            // header, so 65,535 or more data rows switch the output to .xlsx.
                            bool isVersion2 = tab.Rows.Count >= 65535;
                        // Path.GetFileName strips any directory part from reportName, so the file
                        // name built from it contains no folder path.
                        var reportName = conditions.ContainsKey("reportName") ? Path.GetFileName(conditions["reportName"].ToObject<string>()) : "report";
                        string fileName = string.Empty;
                       string ext = "xls";
                        if (isVersion2)
                        {
                            ext = "xlsx";
                        }
                        // The timestamp has one-second resolution, so two exports with the same
                        // report name in the same second get the same file name.
                        fileName += string.Format("{0}_{1}.{2}", reportName, DateTime.Now.ToString("yyyy-MM-dd_HHmmss"),ext);

                        // HttpContext.Current has to be set, so this only works inside a web
                        // request; outside one the null reference is caught and reported as an
                        // error.
                        var dir = HttpContext.Current.Server.MapPath("~/ExportFiles");
                        if (!Directory.Exists(dir))
                        {
                            // Only when the folder is created here is an access rule for IIS_IUSRS
                            // with Modify rights added; an existing folder is left as it is.
                            DirectoryInfo dinfo = Directory.CreateDirectory(dir);
                            System.Security.AccessControl.DirectorySecurity dirsecur = new System.Security.AccessControl.DirectorySecurity();
                            dirsecur.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("IIS_IUSRS", System.Security.AccessControl.FileSystemRights.Modify, System.Security.AccessControl.InheritanceFlags.ContainerInherit, System.Security.AccessControl.PropagationFlags.InheritOnly, System.Security.AccessControl.AccessControlType.Allow));
                            dinfo.SetAccessControl(dirsecur);

                        }
                        filePath = Path.Combine(dir, fileName);

                        // The export field list has the lowercase fixed fields without the empty
                        // group-header field and item_picture, with rn added at the end; the
                        // generated bc_ size fields are not in this list.
                        var fields = fixedColumns
                            .Where(c => !string.IsNullOrWhiteSpace(c.field) && c.field != "item_picture")
                            .Select(c => c.field.ToLower())
                            .Concat(new string[] { "rn" })
                            .ToArray();
                        bool r = ExcelHelper.SizeHorizontalExport(isVersion2, filePath, fields, tab, ref error);
                        if (r)
                        {
                            // On success the physical path is replaced by a path relative to the
                            // site root under ExportFiles.
                            filePath = string.Format("ExportFiles/{0}", fileName);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //按表头导出
                        List<t_sys_grid_column_setting> fixedColumns = GetFixedColumns(conditions["CurrentOperId"].ToString());
                        // Pictures are dropped before renaming so they never reach the workbook.
                        if (tab.Columns.Contains("item_picture"))
                        {
                            tab.Columns.Remove("item_picture");
                        }
                        var removeList = new List<string>();
                        // Columns take their titles as names as well as captions. Hidden ones are
                        // recorded under that new title and removed after the loop, because
                        // removing them while renaming would change the collection being walked.
                        tab.Columns.OfType<DataColumn>().ToList().ForEach(c =>
                        {
                            var fixedColumn = fixedColumns.Where(fc => string.Equals(fc.field, c.ColumnName, StringComparison.CurrentCultureIgnoreCase)).SingleOrDefault();
                            if (fixedColumn != null)
                            {
                                c.ColumnName = fixedColumn.title;
                                c.Caption = fixedColumn.title;
                                if (fixedColumn.hidden == "1")
                                {
                                    removeList.Add(c.ColumnName);

                                }
                            }
                        });

                        foreach (var colname in removeList)
                        {
                            tab.Columns.Remove(colname);
                        }

                        // color_id has no fixed header cell, so it keeps its raw name and is
                        // removed explicitly.
                        tab.Columns.Remove("color_id");

                        if (tab.Columns.Contains("rn"))
                        {
                            tab.Columns["rn"].Caption = "行号";
                            tab.Columns["rn"].SetOrdinal(0);
                            // rn is moved to the first position before its name changes to its
                            // title.
                            tab.Columns["rn"].ColumnName = "行号";
                        }

                        #region 导出为Excel2007的文件 并生成压缩文件
                        // Here the timestamp follows the report name with no separator, unlike the
                        // other mode.
                        var reportName = conditions.ContainsKey("reportName") ? Path.GetFileName(conditions["reportName"].ToObject<string>()) : "report";
                        string fileName = string.Empty;
                        var dir = HttpContext.Current.Server.MapPath("~/ExportFiles");
                        var path = reportName + DateTime.Now.ToString("yyyy-MM-dd_HHmmss");
                        fileName = path + ".xlsx";
                        // The .xlsx path is built by joining with a backslash, and the helper is
                        // given this path for the workbook.
                        var writePath = dir + "\\" + fileName;
                        var filePath1 = writePath;
                        ExcelHelper.GenerateExcelXLSXZip(tab, writePath, 30000, ref filePath1);
                        // The returned relative path names a .zip with the same stem as the .xlsx
                        // written to writePath.
                        filePath = "ExportFiles/" + path + ".zip";
                        #endregion

                    }
                    return true;
                }
                else
                {
                    error = "没有数据导出！";
                    return false;
                }
            }
            catch (Exception e)
            {
                // Every failure in any branch ends here; the exception is logged and only its
                // message is returned through error.
                Logger.Error(e);
                error = e.Message;
                return false;
            }
        }

    }
}
