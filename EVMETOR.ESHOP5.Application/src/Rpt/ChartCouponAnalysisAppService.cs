/*
 * Builds a monthly chart of coupons issued against coupons redeemed. GetSqlString returns one row
 * per month with two counts, and ConvertToCategoryDTO turns each row into a chart category. The
 * SQL aliases month, sendNum and recvNum match the DTO properties that the converter reads, so
 * renaming one means renaming the other.
 */
namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;

    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>
    ///类名：ChartCouponAnalysisAppService
    /// 描述：优惠券分析
    /// 日期：2016/2/23 10:16:07
    /// </summary>
    public class ChartCouponAnalysisAppService:BaseCategoryChartAppService<BaseChartWithCategoryDTO, ChartCouponAnalysisQueryBaseDTO>
    {
        /// <summary>
        /// 按月统计优惠券 t_rm_gift_certificate（同会员环比报表的口径）：发放数为期间内发出（oper_date）的券，按发券门店 send_branch；
        /// 回收数为期间内已使用（status 3，pay_date）的券，按用券门店 pay_branch。门店取 @branch_no，限定授权门店
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A present but empty or whitespace-free blank branch_no counts as absent, so no
            // branch filter is added and only the grant filter limits the rows.
            bool byBranch = !string.IsNullOrEmpty(ConditionString(conditions, "branch_no"));
            // Issued coupons are filtered on send_branch and redeemed ones on pay_branch, so one
            // coupon can fall inside the branch filter for one count and outside it for the other.
            string sendWhere = (byBranch ? " AND g.send_branch like @branch_no" : string.Empty)
                + GrantByBranch("g", "send_branch", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string payWhere = (byBranch ? " AND g.pay_branch like @branch_no" : string.Empty)
                + GrantByBranch("g", "pay_branch", null, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            // UNION ALL keeps every row, so each coupon adds exactly 1 per matching half. For
            // example, a coupon sent in March and used in May adds 1 to sendNum for month 3 and 1
            // to recvNum for month 5.
            return @"SELECT month, SUM(sendNum) AS sendNum, SUM(recvNum) AS recvNum FROM (
                    SELECT MONTH(g.oper_date) AS month, 1 AS sendNum, 0 AS recvNum FROM t_rm_gift_certificate g
                    WHERE g.oper_date between @beginDate and @endDate" + sendWhere + @"
                    UNION ALL
                    SELECT MONTH(g.pay_date) AS month, 0 AS sendNum, 1 AS recvNum FROM t_rm_gift_certificate g
                    WHERE g.status = '3' AND g.pay_date between @beginDate and @endDate" + payWhere + @") t
                GROUP BY month ORDER BY month";
        }

        /// <summary>
        /// Turns each month row into one category with two series values, in a fixed order: sent
        /// first, received second. The chart's series order must match.
        /// </summary>
        protected override List<BaseChartWithCategoryDTO> ConvertToCategoryDTO(List<ChartCouponAnalysisQueryBaseDTO> queryBaseDTO)
        {
            List<BaseChartWithCategoryDTO> result = new List<BaseChartWithCategoryDTO>();
     
            // An empty result set gives an empty list, and a month with no rows gets no category
            // at all rather than zeros.
            foreach (var baseDTO in queryBaseDTO)
            {
                List<decimal> valueList = new List<decimal>();
                valueList.Add(baseDTO.sendNum);
                valueList.Add(baseDTO.recvNum);
                // The label is the bare month number, for example 3 gives "3".
                result.Add(new BaseChartWithCategoryDTO()
                {
                    name = baseDTO.month.ToString(),
                    value = valueList
                });

            }

            return result;
        }
       
     
    }
}
