/*
 * Builds the automatic replenishment trace report. Each row is one approved DY sheet, item and
 * barcode, with requested, shipped and received quantities, their ratio and the barcode stock held
 * under the distribution branch. GetSqlString fills the inner WHERE, which holds the joins and
 * filters applied before grouping, and the outer WHERE, which holds branch and price data rights
 * applied to the grouped rows. GetParams binds a parameter for each condition that GetSqlString
 * added. The field _loginBranchNo is set by GetSqlString and read by GetParams, so
 * @login_branch_no is bound only if GetSqlString has already run on this instance.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Builds parameters, totals and default sort for the automatic replenishment trace report.
    /// Parameter names must match those used by the report SQL.
    /// </summary>
    public partial class RptReplenishTraceAppService : Core.BaseReportAppService<RptReplenishTraceDTO>
    {
        public RptReplenishTraceAppService()
        {
        }

        /// <summary>
        /// 获取SQL条件参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every key below passes the same non-blank test as HasCondition in GetSqlString, so
            // each @ name placed in the SQL gets exactly one parameter.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null falls back to 1900-01-01, so the lower bound never
                // drops rows.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bd = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    bd = beginDate.Value;
                }
                result.Add(new SqlParameter("@beginDate", bd));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A value that converts to null falls back to 9999-01-01, so the upper bound keeps
                // every row.
                DateTime ed = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with a time supplied, uses that time. Earlier
                    // dates run to 23:59:59, so the whole end day counts. For example, midnight
                    // becomes 23:59:59 of that day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        ed = time.Value;
                    }
                    else
                    {
                        ed = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                result.Add(new SqlParameter("@endDate", ed));
            }

            if (conditions.ContainsKey("branch_no_from") && !string.IsNullOrEmpty(conditions["branch_no_from"].ToObject<string>().Trim()))
            {
                // branch_no_from and branch_no_to are each turned into a prefix pattern with a
                // trailing %. They are not range bounds here.
                result.Add(new SqlParameter("@branch_no_from", conditions["branch_no_from"].ToObject<string>().Trim() + "%"));
            }

            // branch_no_from is matched against the sheet's d_branch_no, and branch_no_to against
            // its branch_no, in GetSqlString.
            if (conditions.ContainsKey("branch_no_to") && !string.IsNullOrEmpty(conditions["branch_no_to"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_no_to", conditions["branch_no_to"].ToObject<string>().Trim() + "%"));
            }

            // Item number, class, sheet number and barcode are all prefix patterns. For example,
            // "A1" becomes "A1%" and matches "A1" and "A105".
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // year_no also gets a trailing %, so a partial year text matches by prefix.
                result.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is passed without %, so the SQL must compare it for equality.
                result.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            // The field is null until GetSqlString runs. After that it is never null, because a
            // null branch becomes an empty string there.
            if (_loginBranchNo != null)
            {
                result.Add(new SqlParameter("@login_branch_no", _loginBranchNo));
            }
            return result;
        }

        /// <summary>
        /// 按补货单（DY）、条码逐行跟踪：表、连接、条件与数据权限同未收货（Short）报表，不只列未收完的行；
        /// real_rat 为发货数量/要货数量（同到货率报表）。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The inner query groups by sheet, item, barcode, color and size. ce_qty is requested
            // minus received, with a missing received quantity counted as 0, so a requested 10
            // with no receipts gives 10. The CASE for real_rat returns 0 when the requested total
            // is 0, so it never divides by zero. The stock subquery sums only branches that start
            // with d_branch_no and are longer than four characters, so for "0101" it counts
            // "010101" but not "0101" itself. {0} takes the inner WHERE and {1} the outer one.
            string strSQL = @" 
SELECT  d_branch_no , dbranch_name , branch_no , branch_name , sheet_no , order_status , in_flag ,
        item_no , item_name , item_subno , real_qty , order_qty , num1 , ce_qty , stock_qty , real_rat ,
        item_stock , item_sup_flag , clsName , sale_price ,
        pro_code1 , pro_code2 , pro_code3 , pro_code4 , pro_code5 , pro_code6 ,
        item_barcode , color_id , size_id , color_name , size_name , year_no , season_no , season_name
FROM    ( SELECT  a.d_branch_no ,  --配送分店编号 
                    ( SELECT branch_name FROM t_bd_branch_info WHERE t_bd_branch_info.branch_no = a.d_branch_no ) AS dbranch_name ,
                    a.branch_no ,
                    ( SELECT branch_name FROM t_bd_branch_info WHERE t_bd_branch_info.branch_no = a.branch_no ) AS branch_name ,
                    a.sheet_no ,
                    ( case a.order_status when '0' then '待处理' 
                                          when '1' then '部分发货'
                                          when '2' then '全部发货'
                                          when '3' then '已终止' else '' end) as order_status,
                    ( case ISNULL(a.in_flag,'0') when '0' then '未收货'
                                     when '3' then '部分收货'
                                     when '4' then '全部收货' else '' end) as in_flag,
                    b.item_no , c.item_subno , c.item_name , c.item_clsno , c.item_brand ,
                    ( SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = c.item_clsno ) AS clsName ,
                    c.sale_price ,
                    ( CASE c.item_sup_flag
                        WHEN 'A' THEN '购销'
                        WHEN 'B' THEN '代销'
                        WHEN 'C' THEN '联营'
                        WHEN 'D' THEN '租赁'
                        WHEN 'E' THEN '自产'
                        WHEN 'F' THEN '扣率代销'
                        ELSE ''
                      END ) AS item_sup_flag ,---经营方式    
                    ( CASE c.item_stock WHEN '1' THEN '是' ELSE '否' END ) AS item_stock ,---维护库存    
                    SUM(bq.qty2) AS order_qty ,  ---发货数量  
                    SUM(bq.qty) AS real_qty , ---要货数量    
                    SUM(ISNULL(bq.qty3, 0)) AS num1 ,  ---收货数量  
                    ( SUM(bq.qty) - SUM(ISNULL(bq.qty3, 0)) ) AS ce_qty ,---差额数量
                    ( CASE SUM(bq.qty) WHEN 0 THEN 0 ELSE SUM(bq.qty2) / SUM(bq.qty) END ) AS real_rat ,
                    stock_qty = ISNULL(( SELECT SUM(stock_qty)
                                         FROM   t_im_barcode_stock bs
                                         WHERE  bs.item_no = b.item_no AND bs.item_barcode=bq.item_barcode
                                                AND bs.branch_no LIKE RTRIM(a.d_branch_no) + '%'
                                                AND LEN(bs.branch_no) > 4
                                       ), 0),   ---配送库存 
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=c.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=c.pro_code2) as pro_code2,
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=c.pro_code3) as pro_code3,
                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=c.pro_code4) as pro_code4,
                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=c.pro_code5) as pro_code5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=c.pro_code6) as pro_code6,
                bq.item_barcode , bc.color_id , bc.size_id , MIN(cc.color_name) color_name , MIN(sc.size_name) size_name ,
                MIN(c.year_no) year_no , c.season_no , MIN(sn.season_name) season_name
            FROM    t_pm_sheet_detail b ,
                    t_pm_sheet_master a ,
                    t_bd_item_info c
                    LEFT JOIN t_bd_season_code sn ON sn.season_id = c.season_no ,
                    t_im_sheet_barcode_qty bq,t_bd_item_barcode bc,t_bd_size_code sc,
		            t_bd_color_code cc
            {0}
            GROUP BY a.d_branch_no , a.branch_no , a.sheet_no , a.order_status , a.in_flag ,
                    b.item_no , c.item_subno , c.item_name , c.item_clsno , c.item_brand , c.sale_price ,
                    c.item_sup_flag , c.item_stock ,
                    c.pro_code1 , c.pro_code2 , c.pro_code3 , c.pro_code4 , c.pro_code5 , c.pro_code6 ,
                    c.season_no , bq.item_barcode , bc.color_id , bc.size_id
          ) aa
{1}";
            // Text in inner goes into {0} and filters detail rows before grouping. Text in outer
            // goes into {1} and filters the grouped rows of aa.
            var inner = new System.Text.StringBuilder();
            var outer = new System.Text.StringBuilder();
            // The FROM list joins by commas, so these equalities are the only join conditions.
            // Removing one turns that join into a cross product and inflates every SUM.
            inner.Append(" AND b.sheet_no = a.sheet_no");
            inner.Append(" AND b.item_no = c.item_no");
            inner.Append(" AND a.trans_no = 'DY'");
            // Sheets with status '5' are dropped. A null status counts as empty text, so it is
            // kept.
            inner.Append(" AND ISNULL(a.order_status, '') <> '5'");
            inner.Append(" AND a.approve_flag = '1'");
            inner.Append(" AND bq.sheet_no=b.sheet_no AND bq.item_no=b.item_no ");
            inner.Append(" AND bc.item_barcode=bq.item_barcode AND bc.item_no=bq.item_no ");
            // These are inner joins, so a barcode with no matching size or color code row drops
            // out of the report.
            inner.Append(" AND sc.size_id=bc.size_id AND cc.color_id=bc.color_id ");
            if (HasCondition(conditions, "beginDate")) inner.Append(" AND a.work_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) inner.Append(" AND a.work_date <= @endDate ");
            if (HasCondition(conditions, "branch_no_from")) inner.Append(" AND a.d_branch_no LIKE @branch_no_from");
            if (HasCondition(conditions, "branch_no_to")) inner.Append(" AND a.branch_no LIKE @branch_no_to");
            if (HasCondition(conditions, "item_no")) inner.Append(" AND b.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_clsno")) inner.Append(" AND c.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "sheet_no")) inner.Append(" AND a.sheet_no LIKE @sheet_no");
            if (HasCondition(conditions, "item_barcode")) inner.Append(" AND bq.item_barcode LIKE @item_barcode");
            // year_no is compared with LIKE and a trailing % from GetParams. season_id is compared
            // for equality.
            if (HasCondition(conditions, "year_no")) inner.Append(" AND  (c.year_no like @year_no)");
            if (HasCondition(conditions, "season_id")) inner.Append(" AND  (c.season_no = @season_id)");

            // The grant list is inserted as raw SQL text inside IN(...), so it must already be a
            // valid comma-separated list.
            string dataRightBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Null becomes an empty string, so GetParams binds @login_branch_no whenever this
            // method has run. The header and single-branch filters below depend on that parameter.
            _loginBranchNo = currentBranchNo ?? string.Empty;
            // Operator "1001" skips every branch restriction. The price data-right filters further
            // down still apply to that operator.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Only the requesting branch is checked, by its first four characters, so a
                    // sub-branch such as "010101" is judged as "0101".
                    outer.Append($" AND left(aa.branch_no,4) IN({dataRightBranches})");
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch "0000" without area login excludes only branches whose header is not
                    // "0000". A branch number that is missing from t_bd_branch_info is therefore
                    // not excluded.
                    outer.Append(@"  and (left(aa.branch_no,4) not in (select branch_no from t_bd_branch_info where branch_header!='0000'))  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // A branch header sees its child branches, plus itself when its trade_type is
                    // '1'. The login branch is passed as a parameter, not spliced in as text.
                    outer.Append(" and left(aa.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header=@login_branch_no or ( trade_type='1' and branch_no=@login_branch_no)) ");
                }
                else
                {
                    // Any other branch sees only sheets whose requesting branch is itself.
                    outer.Append(" and left(aa.branch_no,4) = @login_branch_no ");
                }
            }

            DataRightType dataRightType;
            string dataRight;
            // The grant is looked up on every call, but its result is used only when price data
            // authorization is on.
            bool isGrant = CheckDataGrant(currentOperId, out dataRightType, out dataRight);
            if (UsePriceDataAuthorization())
            {
                if (!isGrant)
                {
                    // No grant under price authorization leaves the report empty.
                    outer.Append(" AND 1=2");
                }
                else if (dataRightType == DataRightType.Brand)
                {
                    // With the setting "brand_one_level_6bit" set to "1", the full brand is
                    // filtered before grouping. Otherwise the first two or the first character of
                    // the brand must be in the list, so brand "0312" passes for "03" or "0".
                    // dataRight is inserted as raw text.
                    if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                        inner.AppendFormat(" AND (c.item_brand IN({0})) ", dataRight);
                    else
                        outer.AppendFormat(" AND (left(aa.item_brand,2) IN({0}) OR  left(aa.item_brand,1) IN({0})) ", dataRight);
                }
                else if (dataRightType == DataRightType.Class)
                {
                    // Item classes use the same prefix rule: "0312" passes for "03" or "0".
                    outer.AppendFormat(" AND (left(aa.item_clsno,2) IN({0}) OR left(aa.item_clsno,1) IN({0})) ", dataRight);
                }
            }
            // The inner WHERE is always present because the join conditions are always appended.
            // The outer WHERE is added only when a rights filter was appended.
            return string.Format(strSQL, " WHERE 1=1 " + inner, outer.Length > 0 ? " WHERE 1=1 " + outer : "");
        }

        /// <summary>条件中登录分店的值（参数 @login_branch_no，GetParams 加入）</summary>
        private string _loginBranchNo;

        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            // GetParams uses this same test, so a condition appears in the SQL only when its
            // parameter is also bound.
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        /// <summary>
        /// 获取汇总字段
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // num1 is the stock ceiling and ce_qty the safety stock. Each alias must match a
            // column and a property of RptReplenishTraceDTO.
            string sumSqlString = @"SUM(real_qty) AS real_qty,SUM(order_qty) AS order_qty,SUM(num1) AS num1,SUM(ce_qty) AS ce_qty,SUM(stock_qty) AS stock_qty";
            // real_rat is a per-row ratio and is not included in these totals.
            return sumSqlString;
        }

        /// <summary>
        /// 默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // branch_no here is the requesting branch column of the outer result.
            return "branch_no";
        }
    }
}
