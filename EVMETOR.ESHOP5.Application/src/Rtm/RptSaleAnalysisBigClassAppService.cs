/*
 * Supplies the totals and grouping parts of a grouped sales analysis report: a SQL list of summed
 * sale, return, gift, pre, total, tax and change columns, a matching field-to-expression
 * dictionary, grouping by branch_clsno then branch_no, and no extra ordering fields.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售分析汇总表(大分类)
    /// </summary>
    public partial class RptSaleAnalysisBigClassAppService : BaseGroupReportAppService<RptSaleAnalysisClassDTO>
    {
        protected override string GetSumSqlString()
        {
            // Each alias here matches a key in GetSumDictionary, 13 in all; adding a column means
            // updating both.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt,
                        sum(not_tax_amt) as not_tax_amt,sum(tax_amt) as tax_amt,sum(chg_amt) as chg_amt,sum(real_amt) as real_amt";
        }
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Dictionary.Add throws on a repeated key, so each field can appear only once.
            Dictionary<string, SumExpression> dict = new Dictionary<string, SumExpression>();
            dict.Add("sale_qty", new SumExpression("SUM(sale_qty)"));
            dict.Add("sale_amt", new SumExpression("SUM(sale_amt)"));
            dict.Add("ret_qty", new SumExpression("SUM(ret_qty)"));

            dict.Add("ret_amt", new SumExpression("SUM(ret_amt)"));
            dict.Add("giv_qty", new SumExpression("SUM(giv_qty)"));
            dict.Add("giv_amt", new SumExpression("SUM(giv_amt)"));

            dict.Add("pre_amt", new SumExpression("SUM(pre_amt)"));
            dict.Add("sum_qty", new SumExpression("SUM(sum_qty)"));
            dict.Add("sum_amt", new SumExpression("SUM(sum_amt)"));

            dict.Add("real_amt", new SumExpression("SUM(real_amt)"));
            dict.Add("not_tax_amt", new SumExpression("SUM(not_tax_amt)"));
            dict.Add("tax_amt", new SumExpression("SUM(tax_amt)"));
            dict.Add("chg_amt", new SumExpression("SUM(chg_amt)"));
            return dict;
        }
        protected override List<string> GetGroupByFields()
        {
            // List order sets the grouping order: class first, then branch within class.
            return new List<string>() {"branch_clsno", "branch_no"};
        }

        protected override List<string> GetOrderByFields()
        {
            // An empty list adds no explicit order fields to the grouped query.
            List<string> list = new List<string>();
            return list;
        }

    }
}
