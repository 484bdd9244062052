/*
 * Builds the row query, its parameters and the stored-procedure call text for the ABC sale summary
 * profit report. The rows are the rpttype '2' rows in RptABCSaleSummary that belong to the current
 * operator. GetSqlString gathers an optional brand or class prefix filter and a price-data
 * authorization filter into one fragment and puts it in the {0} slot. GetParams binds @item_brand
 * and @item_clsno under the same presence tests, so the two must change together. RowSql hands the
 * row query to other classes in the assembly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptABCSaleSummaryProfitAppService : BaseReportAppService<RptABCSaleSummaryProfitDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId,string currentBranchNo, string currentBranchTradeType , bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder builder = new StringBuilder();
            // The operator id is written inline with each single quote doubled, and a null id
            // becomes an empty string, so only oper_id = '' matches. The item_picture subquery
            // expects at most one t_bd_item_info row per item_no. Because this text later passes
            // through string.Format, any literal brace added here must be doubled.
            builder.Append(@"SELECT *,item_picture=(SELECT item_picture FROM t_bd_item_info  WHERE item_no=RptABCSaleSummary.item_no) from RptABCSaleSummary WHERE rpttype='2' and oper_id='" + (currentOperId ?? "").Replace("'", "''") + @"' {0} ");
            StringBuilder subWhere = new StringBuilder();
            //1.前端入参处理
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // A key that is present but blank adds no clause. GetParams applies the same test,
                // so this clause never refers to a parameter that was not bound.
                subWhere.Append(@" AND item_brand like @item_brand  ");
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                subWhere.Append(@" AND item_clsno like @item_clsno ");
            }

            //20151010-增加按品牌授权
            // 1. 启用价格授权情况下
            // 2. 未登录超级用户情况下
            DataRightType rightType;
            string rightValue;
            var usePrice = UsePriceDataAuthorization();
            var isCheckDataGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);
            // CheckDataGrant runs even when price authorization is off, but its outputs are read
            // only inside this branch. With it off, no data-right filter is added at all.
            if (usePrice)
            {
                if (isCheckDataGrant)
                {
                    if (rightType == DataRightType.Top2BrandNo)
                    {
                        var brandNoType = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandNoType == "1")
                        {
                            // 如果使用6位编码，品牌编码只能看第1、2层，不能看第3层，
                            // 不启用价格权限的时候的效果逻辑吻合
                            subWhere.AppendFormat(@" AND (item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            // rightValue goes verbatim into IN(...), so it must already be a
                            // comma-separated list of SQL values. For example, with '1','01' the
                            // brand 1203 passes on its first character and 0105 passes on its
                            // first two.
                            subWhere.AppendFormat(@" AND (left(item_brand,2) IN({0}) OR  left(item_brand,1) IN({0})) ", rightValue);
                        }
                    }
                    else if (rightType == DataRightType.Top2ClassNo)
                    {
                        subWhere.AppendFormat(@" AND (left(item_clsno,2) IN({0}) OR left(item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                {
                    // When price authorization is on and no grant is found, this always-false
                    // clause makes the report return no rows.
                    subWhere.Append(" AND 1=2");
                }
            }
            //3.根据开启的条件参数查询一次
            string sql = string.Format(builder.ToString(), subWhere);
            return sql;
        }

        /// <summary>
        /// 本报表的行查询，金额 ABC 报表（RptABCSaleSummaryAmt）取同表的另一类行
        /// </summary>
        internal string RowSql(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every argument is passed through unchanged, so any filter change in GetSqlString
            // shows up here too.
            return GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
        }

        /// <summary>
        /// 根据参数确定Sql参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // The value is trimmed before % is appended, so ' 01 ' becomes '01%' and matches
                // any brand code starting with 01.
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }
        #region 取sp参数
        protected override string GetSPSqlString()
        {
            // These parameters are passed by position, so their order must match the procedure's
            // own parameter list.
            return "exec sp_RptABCSaleSummary @branch_no,@beginDate,@endDate,@item_clsno,@item_brand,@sup_no,@branch_area," +
                   "@DataGrantBranch,@RtpTyle,@oper_id";
        }

        #endregion
    }
}
