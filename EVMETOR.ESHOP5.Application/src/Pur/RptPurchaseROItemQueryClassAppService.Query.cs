/*
 * Builds the SQL text and parameters for a report of approved return sheets summed per full item
 * class code. GetSqlString composes the statement and WHERE clause, and GetParams supplies the
 * values for its placeholders. Both test each filter key the same way, present and non-blank after
 * trimming. GetSqlString also limits rows by the operator's granted branches and, when price data
 * authorization is on, by granted brand or class codes. When either check leaves nothing
 * permitted, it appends 1=2 so the report returns no rows.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 门店退货商品类别查询应用服务类
    /// </summary>
    public partial class RptPurchaseROItemQueryClassAppService : BasePurchaseReportAppService<RptPurchaseROItemQueryClassDTO>
    {
        /// <summary>
        /// 获取实体报表Sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows are grouped by the full item_clsno, and the class name is looked up for that
            // exact code with item_flag '0'. The sums are negated, so stored return quantities of
            // -3 and -2 report 5. Gift quantities (send_qty) are priced at valid_price the same
            // way.
            string sql = @"SELECT t_bd_item_info.item_clsno, --商品类别
                    --t_pm_sheet_detail.item_no as item_no,
                    item_clsname=(select top 1 item_clsname from t_bd_item_cls where item_flag='0' and item_clsno=t_bd_item_info.item_clsno), --类别名称
                    sum(case t_pm_sheet_master.trans_no when 'RO' then t_pm_sheet_detail.real_qty else 0 end)*-1 as return_qty, --退货数量
                    sum(case t_pm_sheet_master.trans_no when 'RO' then t_pm_sheet_detail.real_qty * valid_price else 0 end )*-1 as return_amt, --退货金额

                    sum(case t_pm_sheet_master.trans_no when 'RO' then t_pm_sheet_detail.send_qty else 0 end)*-1 as send_qty,  --退货赠品数量
                        sum(case t_pm_sheet_master.trans_no when 'RO' then t_pm_sheet_detail.send_qty * valid_price else 0 end )*-1 as send_amt --退货金额
                    FROM t_bd_item_info,  
                        t_pm_sheet_detail,   
                        t_pm_sheet_master 
                    {0}
                    group by t_bd_item_info.item_clsno 


                     ";
            StringBuilder strWhere = new StringBuilder();
            // This clause joins the three comma-listed tables and keeps only approved 'RO' sheets.
            // Later fragments all begin with AND to follow it.
            strWhere.Append(@" AND (t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no ) and 
                      ( t_bd_item_info.item_no = t_pm_sheet_detail.item_no ) and 
                      ( t_pm_sheet_master.trans_no = 'RO') AND 
                      ( t_pm_sheet_master.approve_flag='1')

                       ");
            // A filter is added only when its key exists and its trimmed text is not empty. A
            // blank date therefore leaves that end of the range open.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(@"  AND t_pm_sheet_master.work_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND t_pm_sheet_master.work_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Matching uses LIKE with a trailing % added in GetParams, so every filter here is
                // a prefix match on the code.
                strWhere.Append(@" AND t_pm_sheet_master.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND t_pm_sheet_master.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose first four branch characters name a branch in
                // t_bd_branch_info with a class code starting with the area value.
                strWhere.Append(@" AND  left(t_pm_sheet_master.branch_no,4) in(select branch_no from t_bd_branch_info where branch_clsno like @branch_area )");
            }
            // The grant list returned here is inserted as raw text inside IN(...) against the
            // four-character branch prefix.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // The operator id "1001" skips the branch restriction. Any other operator with an
            // empty grant list gets 1=2 and sees nothing.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(grantBranch))
                {
                    strWhere.Append($" AND left(t_pm_sheet_master.branch_no,4) IN({grantBranch})");
                }
                else
                {
                    strWhere.Append(" AND 1=2");
                }
            }

            bool usePriceDataAuth = UsePriceDataAuthorization();
            Domain.Admin.Contract.DataRightType dataRightType;
            string priceDataGrantValue;
            // The grant type and value come back through out parameters. They are used only inside
            // the authorization branch below.
            bool grant = CheckDataGrant(currentOperId, out dataRightType, out priceDataGrantValue);
            if (usePriceDataAuth)//进价需要数据授权权限控制
            {
                if (grant)
                {
                    if (dataRightType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        string one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // A setting of "1" compares the whole brand code. Anything else, including
                        // the default "0", compares one- and two-character brand prefixes.
                        if (one_level == "1")
                        {
                            strWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", priceDataGrantValue);
                        }
                        else
                        {
                            strWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", priceDataGrantValue);
                        }
                    }
                    else if (dataRightType == Domain.Admin.Contract.DataRightType.Class)
                    {
                        // A class grant passes an item when the first two or first one characters
                        // of item_clsno are in the list. For example, class "0203" passes with
                        // '02' or '0'.
                        strWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", priceDataGrantValue);
                    }
                }
                else
                {
                    // Price authorization is on but the operator has no grant, so the clause makes
                    // the result empty.
                    strWhere.Append(" AND 1=2");
                }
            }
            // The join conditions are always present, so this always produces "WHERE 1=1" followed
            // by the AND fragments.
            var where = strWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strWhere.ToString()) : "";
            var _sql = string.Format(sql, where);
            return _sql;
        }

        /// <summary>
        /// 生成Parameter列表
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Builds parameters in the order of the checks below. The order is not significant
            // because SqlParameter objects are matched by name.
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This is the fallback used when the supplied begin date converts to null.
                DateTime begin_time = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    begin_time = (DateTime)beginDate;
                }
                paras.Add(new SqlParameter("@beginDate", begin_time));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end_time = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later is capped at the supplied time when one is
                    // given. Without a time, it takes the end-of-day path.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end_time = (DateTime)time;
                    }
                    else
                    {
                        // An earlier end date is extended by 23 hours, 59 minutes and 59 seconds,
                        // so day D ends at D 23:59:59.
                        var temp = ((DateTime)endDate);
                        temp = temp.AddHours(23);
                        end_time = temp.AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", end_time));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Each code filter is trimmed and given a trailing %, turning "S01" into "S01%".
                paras.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            // This returns the collected parameters. If no filters were supplied, the list is
            // empty.
            return paras;
        }
    }
}
