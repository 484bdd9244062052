/*
 * Builds a detailed sales report by counter from the sale-flow table. It has a row DTO, a report
 * service that writes the SQL text and its parameters, and a column controller that adds price
 * columns according to an operator's price rights. GetSqlString and GetParams test each filter
 * condition in the same way, so every @name placed in the WHERE text gets a matching SqlParameter.
 * User filters are bound as parameters, while branch and data-right restrictions are written
 * straight into the SQL text. Return rows (sell_way 'B') come back with negative quantities and
 * amounts, so sums over mixed rows net out.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One report row per sale-flow line; the query's column aliases match these property names.
    /// Quantity and amount fields are already signed, so a return line carries negative values.
    /// </summary>
    public class RptSaleDetailsOfCounterDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary> 
        public string branch_name { get; set; }

        /// <summary>
        /// 柜台编码
        /// </summary> 
        public string counter_no { get; set; }

        /// <summary>
        /// 柜台
        /// </summary> 
        public string counter_name { get; set; }

        /// <summary>
        /// 小票号
        /// </summary> 
        public string flow_no { get; set; }

        /// <summary>
        /// 业务日期时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary> 
        public string item_name { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary> 
        public string item_barcode { get; set; }

        /// <summary>
        /// 颜色
        /// </summary> 
        public string color_name { get; set; }

        /// <summary>
        /// 尺码
        /// </summary> 
        public string size_name { get; set; }

        /// <summary>
        /// 季节
        /// </summary> 
        public string season_name { get; set; }

        /// <summary>
        /// 年份
        /// </summary> 
        public string year_no { get; set; }

        /// <summary>
        /// 商品单位
        /// </summary> 
        public string unit_no { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary> 
        public string item_size { get; set; }

        /// <summary>
        /// 销售方式 【销售，退货，赠品】
        /// </summary> 
        public string sell_way { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary> 
        public Nullable<decimal> sale_qty { get; set; }

        /// <summary>
        /// 收银
        /// </summary> 
        public string cashier_id { get; set; }

        /// <summary>
        /// Operator name looked up in t_sys_operator by cashier_id. It is null when no operator row
        /// matches, because the lookup is a scalar subquery.
        /// </summary>
        public string cashier_name { get; set; }

        /// <summary>
        /// 导购员
        /// </summary> 
        public string sale_man { get; set; }

        /// <summary>
        /// 导购员名称
        /// </summary> 
        public string sale_name { get; set; }

        /// <summary>
        /// 销售价
        /// </summary> 
        public Nullable<decimal> sale_price { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary> 
        public Nullable<decimal> sale_amt { get; set; }

        /// <summary>
        /// 进价
        /// </summary> 
        public Nullable<decimal> purchase_price { get; set; }

        /// <summary>
        /// 进价金额
        /// </summary> 
        public Nullable<decimal> purchase_amt { get; set; }


        /// <summary>
        /// 原价
        /// </summary> 
        public Nullable<decimal> original_price { get; set; }

        /// <summary>
        /// 原价金额
        /// </summary> 
        public Nullable<decimal> original_amt { get; set; }
    }
    /// <summary>
    /// Supplies the base report service with this report's SQL, parameters, sum expression and
    /// default sort.
    /// </summary>
    public class RptSaleDetailsOfCounterAppService : BaseReportAppService<RptSaleDetailsOfCounterDTO>
    {
        /// <summary>
        /// Returns the full SELECT with the WHERE clause in place of {0}. The clause holds the user
        /// filters, then the branch restriction for the current operator, then the brand or type
        /// data-right restriction.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The ticket number in sell_way is mapped to a label: 'C' is a gift, 'B' a return and
            // anything else a sale. Quantities, sale_money, original and purchase amounts are
            // negated for 'B'. Example: a return of 2 at source_price 50 gives sale_qty -2 and
            // original_amt -100. purchase_price comes from dbo.fn_get_branch_price for the row's
            // item and branch. The text has no braces besides {0}, so any braces added later must
            // be doubled for string.Format.
            string txtSql = @"  SELECT saleFlow.flow_id ,
        saleFlow.flow_no ,
        saleFlow.branch_no ,
        bi.branch_name,
        saleFlow.item_no ,
        saleFlow.item_barcode ,
        saleFlow.source_price AS original_price ,
        saleFlow.source_price * ( CASE saleFlow.sell_way
                                    WHEN 'B' THEN -saleFlow.sale_qnty
                                    ELSE saleFlow.sale_qnty
                                  END ) AS original_amt , --原价金额 
        saleFlow.sale_price ,
        ( CASE saleFlow.sell_way
            WHEN 'B' THEN -saleFlow.sale_qnty
            ELSE saleFlow.sale_qnty
          END ) AS sale_qty ,
        ( CASE saleFlow.sell_way
            WHEN 'B' THEN -saleFlow.sale_money
            ELSE saleFlow.sale_money
          END ) AS sale_amt ,
        ( CASE saleFlow.sell_way
            WHEN 'C' THEN '赠送'
            WHEN 'B' THEN '退货'
            ELSE '销售'
          END ) AS sell_way ,
        saleFlow.oper_id AS cashier_id ,
		cashier_name =(SELECT oper_name FROM  t_sys_operator WHERE oper_id=saleFlow.oper_id),
        saleFlow.sale_man ,
        saleFlow.counter_id AS counter_no ,
        saleFlow.oper_date ,
        itemInfo.item_name ,itemInfo.item_picture,
		itemInfo.year_no,itemInfo.unit_no,itemInfo.item_size,
		(SELECT color_name FROM  t_bd_color_code WHERE itemBarcode.color_id =t_bd_color_code.color_id) AS color_name ,
       size_name= (SELECT size_name FROM  t_bd_size_code WHERE itemBarcode.size_id =t_bd_size_code.size_id),
         dbo.fn_get_brand_name(itemInfo.item_brand) AS item_brand ,
        ( SELECT    season_name
          FROM       t_bd_season_code
          WHERE     t_bd_season_code.season_id = itemInfo.season_no
        ) AS season_name ,
         dbo.fn_get_branch_price(saleFlow.item_no, 'price', saleFlow.branch_no) AS purchase_price ,
         dbo.fn_get_branch_price(saleFlow.item_no, 'price', saleFlow.branch_no)
        * ( CASE saleFlow.sell_way
              WHEN 'B' THEN -saleFlow.sale_qnty
              ELSE saleFlow.sale_qnty
            END ) AS purchase_amt ,
        ( SELECT TOP 1
                    counter_name
          FROM       t_rm_counter
          WHERE     counter_id = saleFlow.counter_id
        ) AS counter_name ,
        ( SELECT    sale_name
          FROM      t_rm_saleman
          WHERE     sale_id = saleFlow.sale_man
        ) AS sale_name
 FROM    t_rm_saleflow saleFlow
        LEFT JOIN  t_bd_item_info itemInfo ON saleFlow.item_no = itemInfo.item_no
        LEFT JOIN  t_bd_item_barcode itemBarcode ON  itemBarcode .item_no = saleFlow.item_no and
                    itemBarcode.item_barcode = saleFlow.item_barcode
		LEFT JOIN t_bd_branch_info bi ON bi.branch_no=saleFlow.branch_no
                            {0}
                          ";

            // Every fragment starts with " AND", so it can follow the "WHERE 1=1" that is added at
            // the end.
            StringBuilder sbWhereExpression = new StringBuilder();
            // A condition counts only if its key is present and its trimmed text is non-empty.
            // GetParams uses the same test, so the placeholder and its parameter always appear
            // together.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhereExpression.Append(" AND saleFlow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhereExpression.Append(" AND saleFlow.oper_date <= @endDate ");
            }



            // The LIKE filters below get a trailing % from GetParams, which makes them prefix
            // matches. Example: flow_no "A12" matches every ticket starting with A12.
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sbWhereExpression.Append(" AND saleFlow.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhereExpression.Append(" AND saleFlow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhereExpression.Append(" AND saleFlow.item_no LIKE @item_no");
            }
            // This filters on the raw sell_way code in the table, such as 'B', not on the
            // translated label of the same name in the SELECT list.
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                sbWhereExpression.Append(" AND saleFlow.sell_way LIKE @sell_way");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhereExpression.Append(" AND saleFlow.sale_man LIKE @sale_man");
            }

            // The counter filter is applied to saleFlow.counter_id, which the SELECT exposes as
            // counter_no.
            if (conditions.ContainsKey("counter_no") && !string.IsNullOrEmpty(conditions["counter_no"].ToObject<string>().Trim()))
            {
                sbWhereExpression.Append(" AND saleFlow.counter_id LIKE @counter_no");
            }
            // The grant result is written into the SQL as raw text, not as a parameter. Its text
            // must therefore already be valid SQL where it is used: a single value in the
            // comparisons below, and a list inside IN at 281.
            string grantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //排除超级操作员1001
            if (currentOperId != "1001")
            {
                // Branch restrictions compare only the first four characters of
                // saleFlow.branch_no.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Operators at a header branch see branches whose branch_header equals the
                        // grant, plus the trade_type '1' branch whose number equals it.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhereExpression.Append(" AND left(saleFlow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            // Operators at other branches see only rows whose four-character
                            // branch prefix equals the grant.
                            sbWhereExpression.Append(" AND left(saleFlow.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // With no granted branch, "1=2" makes the query return no rows instead of
                        // all rows.
                        sbWhereExpression.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Area login at branch "0000" limits rows to the granted list.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhereExpression.Append(" AND left(saleFlow.branch_no,4) IN(" + grantBranch + ")");
                        // Branches with trade_type '1' are then removed, even if they are in the
                        // granted list.
                        sbWhereExpression.Append(" AND left(saleFlow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhereExpression.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//当前是电商
                {
                    // The grant value is only checked for presence here and is not used in the
                    // filter.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Rows are kept only when their branch prefix is not a branch that has a
                        // header other than '0000' and is not a trade_type '1' branch.
                        sbWhereExpression.Append(" AND left(saleFlow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhereExpression.Append(" AND 1=2");
                    }
                }
            }
            //进行商品品牌，类型数据权限过滤
            EVMETOR.ESHOP5.Domain.Admin.Contract.DataRightType dataType;
            string dataRightInfo;
            //是否只有销售权限才可查看成本价，是的话需要进行包含成本价的商品的数据权限过滤
            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();
            // The out values give the kind of data right (brand or type) and a list that is
            // inserted as text into IN(...).
            bool hasDataGrant = this.CheckDataGrant(currentOperId, out dataType, out dataRightInfo);
            if (usePriceDataAuthorization)
            {
                if (hasDataGrant)
                {
                    if (dataType == Domain.Admin.Contract.DataRightType.brand)//品牌
                    {
                        // The brand_one_level_6bit setting, with default "0", decides how
                        // item_brand is compared with the granted list.
                        string brandLen = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandLen == "1")
                        {
                            // With the setting at "1", the whole item_brand must appear in the
                            // list.
                            sbWhereExpression.AppendFormat(" AND (itemInfo.item_brand IN({0})) ", dataRightInfo);
                        }
                        else
                        {
                            // Otherwise a brand matches if its first two or first one characters
                            // are in the list. Example: a list holding '01' matches item_brand
                            // '0103'.
                            sbWhereExpression.AppendFormat(" AND (left(itemInfo.item_brand,2) IN({0}) OR  left(itemInfo.item_brand,1) IN({0})) ", dataRightInfo);
                        }
                    }
                    else if (dataType == Domain.Admin.Contract.DataRightType.type)//类型
                    {
                        // Type rights use the same one-or-two-character prefix match on
                        // item_clsno.
                        sbWhereExpression.AppendFormat(" AND (left(itemInfo.item_clsno,2) IN({0}) OR left(itemInfo.item_clsno,1) IN({0})) ", dataRightInfo);
                    }
                }
                else
                {
                    // When price data authorization is on and the operator has no data grant,
                    // "1=2" returns no rows.
                    sbWhereExpression.Append(" AND 1=2");
                }
            }
            // With no fragments the WHERE is left out. Otherwise "1=1" anchors the leading AND of
            // the first fragment.
            string whereClause = sbWhereExpression.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhereExpression.ToString()) : "";
            string strSql = string.Format(txtSql, whereClause);
            return strSql;
        }

        protected override string GetSumSqlString()
        {
            // Only the quantity is summed. Because returns are negative, the total is the net
            // quantity.
            return "SUM(sale_qty) AS sale_qty";
        }
        protected override string GetDefaultSort()
        {
            // Newest sale lines come first unless the caller sorts in another way.
            return "oper_date desc ";
        }

        /// <summary>
        /// Builds the parameters for the placeholders written by GetSqlString. Each one is added
        /// under the same condition test, so the two lists stay in step. The time argument is used
        /// only to cap an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fixed floor is used only when the value converts to null. The presence
                // check above means a blank string never reaches this point.
                DateTime dtStartDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dtStartDate = beginDate.Value;
                }
                paramList.Add(new SqlParameter("@beginDate", dtStartDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // This fixed ceiling applies only when endDate converts to null.
                DateTime dtEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time, but only
                    // when one is given. Without it, the date-only or explicit-time rules below
                    // apply.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        //当查询的结束时间大于当天时间时程序自动处理 将结束时间记为当前时间
                        dtEndDate = time.Value;
                    }
                    else
                    {
                        // A nonzero time of day is kept exactly as given. A bare date at midnight
                        // is moved to 23:59:59 of the same day, so the <= comparison includes that
                        // whole day.
                        if (endDate.Value.TimeOfDay.Ticks > 0)
                        {
                            //如果用户已传递具体时间，则使用用户传递的时间
                            dtEndDate = endDate.Value;
                        }
                        else
                        {
                            //如果用户直传递了是日期，则结束时间记为23:59:59
                            dtEndDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }
                }
                paramList.Add(new SqlParameter("@endDate", dtEndDate));
            }

            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // The trailing % here and in the parameters below makes each LIKE a prefix match.
                // This matches the LIKE clauses in GetSqlString.
                paramList.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("counter_no") && !string.IsNullOrEmpty(conditions["counter_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@counter_no", conditions["counter_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // sell_way is matched as a prefix of the raw code. A value such as "B" selects
                // return lines.
                paramList.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim() + "%"));
            }

            // The list may be empty when no filters are set. GetSqlString then also adds no
            // placeholders.
            return paramList;
        }
    }

    /// <summary>
    /// 柜台销售明细表 对只有销售价权限与销售价和成本价权限的用户不同表头显示
    /// </summary>
    public class RptSaleDetailsOfCounterColumnCtrl : IGridColumnCtrl
    {
        /// <summary>
        /// Appends price columns to cols according to the operator's price rights. Nothing is
        /// removed, and an operator with none of the checked rights gets none of these columns.
        /// </summary>
        public void DealColumnsWithOperRights(string operId, List<t_sys_grid_column_setting> cols)
        {
            // The six column definitions differ only in field, title and orderIndex, which runs
            // from 16 to 21 in the order they are declared.
            t_sys_grid_column_setting colSalePrice = new t_sys_grid_column_setting()
            {
                flag = "RptSaleDetailsOfCounter",
                field = "sale_price",
                title = "销售价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 16,
                operId = "",
            };

            t_sys_grid_column_setting colSaleAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleDetailsOfCounter",
                field = "sale_amt",
                title = "销售金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 17,
                operId = "",
            };
            t_sys_grid_column_setting colPurchasePrice = new t_sys_grid_column_setting()
            {
                flag = "RptSaleDetailsOfCounter",
                field = "purchase_price",
                title = "进价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 18,
                operId = "",
            };
            t_sys_grid_column_setting colpurchaseAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleDetailsOfCounter",
                field = "purchase_amt",
                title = "进价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 19,
                operId = "",
            };
            t_sys_grid_column_setting colOriginalPrice = new t_sys_grid_column_setting()
            {
                flag = "RptSaleDetailsOfCounter",
                field = "original_price",
                title = "原价",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 20,
                operId = "",
            };
            t_sys_grid_column_setting colOriginalAmt = new t_sys_grid_column_setting()
            {
                flag = "RptSaleDetailsOfCounter",
                field = "original_amt",
                title = "原价金额",
                width = 90,
                align = "right",
                halign = "center",
                formatter = "price",
                editor = "",
                sortable = "0",
                hidden = "0",
                checkbox = "0",
                isPrint = "1",
                styler = "",
                orderIndex = 21,
                operId = "",
            };
            OperGrantService _OperGrantSrv = new OperGrantService();
            // The price rights list is checked for three values. ALL ends the method early, while
            // the other two checks are independent.
            List<PriceGrantType> schemalist = _OperGrantSrv.GetPriceRights(operId);
            // ALL adds all six columns at once, then returns so that none are added twice.
            if (schemalist.Contains(PriceGrantType.ALL))//超级权限
            {
                cols.Add(colSalePrice);
                cols.Add(colSaleAmt);
                cols.Add(colOriginalPrice);
                cols.Add(colOriginalAmt);
                cols.Add(colPurchasePrice);
                cols.Add(colpurchaseAmt);
                return;
            }
            // This right adds the sale price, sale amount, original price and original amount
            // columns.
            if (schemalist.Contains(PriceGrantType.SALE_AND_PURCHASE_PRICE))//【当为查看销售价权限】
            {
                cols.Add(colSalePrice);
                cols.Add(colSaleAmt);
                cols.Add(colOriginalPrice);
                cols.Add(colOriginalAmt);
            }
            // This check is independent of the one above. An operator holding both rights gets all
            // six columns, the same as ALL.
            if (schemalist.Contains(PriceGrantType.PURCHASE_PRICE))//【当为查看成本价权限】
            {
                cols.Add(colPurchasePrice);
                cols.Add(colpurchaseAmt);
            }
        }
    }


}
