/*
 * Builds the SQL text and parameters for a report of approved return sheets (trans_no 'RO'),
 * summed per item brand and per two-character class prefix. GetSqlString and GetParams override
 * members of BasePurchaseReportAppService. Each optional filter is tested the same way in both:
 * the key is present and its trimmed string is not blank. That way, a placeholder written into the
 * SQL has a matching parameter to bind. GetSqlString also limits rows to the operator's granted
 * branches and, when price data authorization is on, to granted brand or class codes.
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
    /// 门店退货商品品牌查询应用服务类
    /// </summary>
    public partial class RptPurchaseROItemQueryBrandAppService : BasePurchaseReportAppService<RptPurchaseROItemQueryBrandDTO>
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
            // The {0} slot receives the whole WHERE clause built below. Rows are grouped by brand
            // and the first two characters of the item class code, so one brand spread over
            // several classes with the same two-character prefix gives one row. Each sum is
            // multiplied by -1, so a detail real_qty of -5 reports a return_qty of 5. The amounts
            // are quantity times valid_price.
            string sql = @"SELECT t_bd_item_info.item_brand, --商品品牌
                                    --t_pm_sheet_detail.item_no as item_no,
                                    item_brandname=(select top 1 item_brandname from t_bd_item_brand where  item_brand=t_bd_item_info.item_brand), --品牌名称
                                    left(t_bd_item_info.item_clsno,2) as item_clsno, --商品类别
                                    item_clsname=(select top 1 item_clsname from t_bd_item_cls where item_flag='0' and item_clsno=left(t_bd_item_info.item_clsno,2)),--类别名称
                                    sum(case t_pm_sheet_master.trans_no when 'RO' then t_pm_sheet_detail.real_qty else 0 end)*-1 as return_qty, --退货数量
                                    sum(case t_pm_sheet_master.trans_no when 'RO' then t_pm_sheet_detail.real_qty * valid_price else 0 end )*-1 as return_amt, --退货金额

                                    sum(case t_pm_sheet_master.trans_no when 'RO' then t_pm_sheet_detail.send_qty else 0 end)*-1 as send_qty,  --退货赠品数量
                                    sum(case t_pm_sheet_master.trans_no when 'RO' then t_pm_sheet_detail.send_qty * valid_price else 0 end )*-1 as send_amt --退货金额
                            FROM t_bd_item_info,  
                                 t_pm_sheet_detail,   
                                 t_pm_sheet_master 
                            {0}

                             group by  t_bd_item_info.item_brand,left(t_bd_item_info.item_clsno,2) 
                           ";
            StringBuilder strWhere = new StringBuilder();
            // These join conditions are appended first because the FROM list uses comma joins.
            // Without them the three tables would form a cross product. Every later fragment
            // starts with AND so it can follow them.
            strWhere.Append(@" AND (t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no ) and 
                                  ( t_bd_item_info.item_no = t_pm_sheet_detail.item_no ) and 
                                  ( t_pm_sheet_master.trans_no = 'RO') AND 
                                  ( t_pm_sheet_master.approve_flag='1')

                           ");
            // Each optional filter needs both the key and a non-blank trimmed value. GetParams
            // repeats the same test so the placeholder and its parameter appear together.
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
                // The LIKE filters get a trailing % in GetParams, so they are prefix matches. A
                // branch_no of "01" matches every branch number starting with "01".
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
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                strWhere.Append(@" AND t_pm_sheet_master.supcust_no LIKE @supcust_no");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Keeps sheets whose four-character branch prefix is a branch_no in
                // t_bd_branch_info with a branch_clsno starting with the given area value.
                strWhere.Append(@" AND LEFT(t_pm_sheet_master.branch_no,4) IN(SELECT branch_no FROM t_bd_branch_info WHERE  branch_clsno like @branch_area )");
            }

            // The granted branch list is spliced directly inside IN(...). It is compared with the
            // first four characters of the sheet's branch number.
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // For the operator id "1001" no branch restriction is added. For any other operator,
            // an empty grant list appends 1=2, which makes the result empty.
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
            // CheckDataGrant runs in every case, but its result only matters when price data
            // authorization is on.
            bool grant = CheckDataGrant(currentOperId, out dataRightType, out priceDataGrantValue);
            if (usePriceDataAuth)//进价需要数据授权权限控制
            {
                if (grant)
                {
                    if (dataRightType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // The system setting is read with a default of "0". Any value other than
                        // "1" takes the prefix-matching branch below.
                        string one_level = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (one_level == "1")
                        {
                            // With the setting at "1", the full brand code must appear in the
                            // granted list.
                            strWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", priceDataGrantValue);
                        }
                        else
                        {
                            // Otherwise a brand passes if its first two or first one characters
                            // are granted. For example, brand "AB01" passes when the list holds
                            // 'AB' or 'A'.
                            strWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", priceDataGrantValue);
                        }
                    }
                    else if (dataRightType == Domain.Admin.Contract.DataRightType.Class)
                    {
                        // Class grants use the same one- or two-character prefix test on
                        // item_clsno. A grant with any other DataRightType adds no item
                        // restriction.
                        strWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", priceDataGrantValue);
                    }
                }
                else
                {
                    // Authorization is required but no grant was found, so 1=2 makes the report
                    // return no rows.
                    strWhere.Append(" AND 1=2");
                }
            }
            // The builder always holds the join conditions by this point, so the result starts
            // with WHERE 1=1. The leading AND of each fragment attaches to that.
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
            // Returns the values for the placeholders GetSqlString writes. Each parameter is added
            // under the same key-present and non-blank test.
            List<SqlParameter> paras = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A string that converts to a null DateTime falls back to 1900-01-01, which leaves
                // the lower bound effectively open.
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
                // A null converted end date keeps the far-future bound, which leaves the upper
                // bound effectively open.
                DateTime end_time = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // When the end date is today or later and a time was passed in, that time
                    // becomes the bound. This stops the range at the given moment instead of at
                    // the end of the day.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end_time = (DateTime)time;
                    }
                    else
                    {
                        // Otherwise the bound is pushed to the last second of the chosen day, so
                        // day D becomes D 23:59:59 and that whole day is included.
                        var temp = ((DateTime)endDate);
                        temp = temp.AddHours(23);
                        end_time = temp.AddMinutes(59).AddSeconds(59);
                    }
                }
                paras.Add(new SqlParameter("@endDate", end_time));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The trimmed value gets a trailing % for a prefix LIKE, so " S01 " becomes
                // "S01%".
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
            // The list may be empty when no filter was given. The SQL then has no optional
            // placeholders to bind.
            return paras;
        }
    }
}
