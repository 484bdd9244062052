using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptItemDailyVariationAnalysisAppService
    {
        /// <summary>
        /// 商品每日动销分析：按序号区间取本页明细（@summary = 0），合计行与总行数取自汇总查询（CreateReportSum）。
        /// 序号区间为空时取全部行。
        /// </summary>
        public ResultResponse<RptItemDailyVariationAnalysisDTO> QueryNew(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            ResultResponse<RptItemDailyVariationAnalysisDTO> ret = new ResultResponse<RptItemDailyVariationAnalysisDTO>();
            try
            {
                var list = GetParameters(0, beginPosition ?? 1, endPosition ?? int.MaxValue, conditions);
                list.Add(new SqlParameter("@orderBy", string.IsNullOrEmpty(sort) ? "branch_no ASC" : sort + (asc ? " ASC" : " DESC")));
                ret.Rows = Repository.Database.SqlQuery<RptItemDailyVariationAnalysisDTO>(
                    @"exec sp_item_daily_variation_rpt @queryType, @summary, @BeginDate, @EndDate, @begin_index, @end_index
                , @item_no, @branch_clsno, @branch_no, @item_clsno, @supcust_no, @fabric_no, @lining_no, @price_option, @pro_code1, @pro_code2, @pro_code3, @pro_code4, @pro_code5
                , @pro_code6, @pro_code7, @pro_code8, @pro_code9,@year,@season, @stock_qty_begin, @stock_qty_end, @cost_amt_begin, @cost_amt_end , @entry_stock_days_begin , @entry_stock_days_end
                , @sale_qnty_begin, @sale_qnty_end, @sale_amt_begin, @sale_amt_end, @pi_qty_begin, @pi_qty_end, @pi_amt_begin , @pi_amt_end, @turnover_rate_begin, @turnover_rate_end
                , @turnover_days_begin, @turnover_days_end, @stock_sale_rate_begin, @stock_sale_rate_end, @sold_out_rate_begin , @sold_out_rate_end, @orderBy", list.ToArray()).ToList();
                var sum = CreateReportSum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                ret.Summary = sum.row;
                ret.Total = sum.total;
            }
            catch (Exception ex)
            {
                ret.SetSysError(ex.Message);
            }
            return ret;
        }
    }
}
