/*
 * Builds the counter item report, a SQL query listing branch price rows (t_pc_branch_price) with
 * their item, class, brand, branch and counter names. GetQueryStr supplies the fixed SELECT, and
 * GetWhereArg turns the request conditions into and-clauses that name SQL parameters. GetParams
 * builds those parameters from the same conditions. The two filter methods must test each key the
 * same way, because a clause whose parameter is absent makes the statement fail. branch_no is the
 * default sort, and no summary SQL is given.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{

    public partial class RmCounterItemSetAppService : BaseReportAppService<RmCounterItemSetDTO>
    {
        /// <summary>
        /// The name for the InvalidCounter constant comes from the enum's description, not from
        /// t_rm_counter, so rows on that counter still show a name; every other counter name comes
        /// from the rm join.
        /// </summary>
        private static string GetQueryStr()
        {
            StringBuilder sb = new StringBuilder();
            string counter_id, counter_name;
            EConstVal nounconst = EConstVal.InvalidCounter;
            // Both values come from the enum rather than from request input, and are written
            // straight into the SQL text; counter_id is the number's text, matching how
            // SetBranchPriceToInvalidCounter stores it.
            counter_id = nounconst.GetEnumInt().ToString();
            counter_name = EConstVal.InvalidCounter.GetDescription();
            // Stock joins on the first four characters of its branch_no, e.g. a stock row for
            // branch 000101 matches price branch 0001, and with(nolock) reads stock without taking
            // shared locks. Every join is LEFT, so price rows still appear when their item,
            // branch, class, brand or counter row is absent.
            sb.Append(@" SELECT tb.branch_no,bi.branch_name,t.item_no,t.item_name,t.item_clsno,c.item_clsname,
                     t.item_brand,b.item_brandname,tb.counter_id,
                     (CASE WHEN tb.counter_id='" + counter_id + "' THEN '" + counter_name + @"' ELSE  rm.counter_name END ) AS counter_name
                     FROM  t_pc_branch_price tb
                     LEFT JOIN t_im_branch_stock s with(nolock) on tb.item_no=s.item_no and tb.branch_no=left(s.branch_no,4)
                     LEFT JOIN t_bd_item_info t ON t.item_no=tb.item_no
                     LEFT JOIN t_bd_branch_info bi ON bi.branch_no=tb.branch_no
                     LEFT JOIN t_bd_item_cls c ON c.item_clsno=t.item_clsno
                     LEFT JOIN dbo.t_bd_item_brand b ON b.item_brand=t.item_brand
                     LEFT JOIN t_rm_counter rm ON rm.counter_id=tb.counter_id  
				      ");
            return sb.ToString();
        }

        /// <summary>
        /// 获取查询条件
        /// </summary>
        /// <param name="conditions">查询条件集合[key:查询键,val:查询值]</param>
        /// <returns></returns>
        private string GetWhereArg(Dictionary<string, JToken> conditions)
        {
            // Each fragment begins with " and", so any number of them can be concatenated; an
            // empty result means no filter at all.
            StringBuilder arg = new StringBuilder();

            //柜台
            if (conditions.ContainsKey("counter_id") && !string.IsNullOrEmpty(conditions["counter_id"].ToObject<string>().Trim()))
            {
                // A counter_id equal to the INoVal constant adds no clause, so that value means no
                // counter filter; GetParams skips the parameter under the same test.
                if (conditions["counter_id"].ToObject<string>().Trim() != EJxcCxConst.INoVal.GetEnumInt().ToString())
                {
                    arg.Append(" and tb.counter_id =@counter_id");
                }

            }

            //商品大类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {

                arg.Append(" and t.item_clsno =@item_clsno");

            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {

                arg.Append(" and t.item_brand =@item_brand");

            }
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {

                arg.Append(" and tb.branch_no =@branch_no");

            }
            
            //只显示有效库存的商品  
            if (conditions.ContainsKey("only_validStock") && conditions["only_validStock"].ToObject<bool>())
            {
                // Needs no parameter. Because stock is LEFT joined, price rows with no matching
                // stock row have a NULL stock_qty and are dropped by this test as well.
                arg.Append(" AND s.stock_qty <> 0");
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Uses LIKE because GetParams appends % to the value, which turns the search into
                // a prefix match.
                arg.Append(" AND t.item_no LIKE @item_no");
            }
            //年份
            if (conditions.ContainsKey("slt_year") && !string.IsNullOrEmpty(conditions["slt_year"].ToObject<string>().Trim()))
            {

                arg.Append(" and t.year_no =@slt_year");

            }
            //季节
            if (conditions.ContainsKey("slt_season") && !string.IsNullOrEmpty(conditions["slt_season"].ToObject<string>().Trim()))
            {
                // As with counter_id, the INoVal value for season means no filter and adds no
                // clause.
                if (conditions["slt_season"].ToObject<string>().Trim() != EJxcCxConst.INoVal.GetEnumInt().ToString())
                {
                    arg.Append(" and t.season_no =@slt_season");
                }

            }
            return arg.ToString();
        }

        protected override string GetSumSqlString()
        {

            // This report supplies no summary SQL, so an empty string is returned.
            return "";
        }

        protected override string GetDefaultSort()
        {
            // Names the branch_no column of the SELECT list in GetQueryStr, where tb.branch_no
            // comes out as branch_no.
            return "branch_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameter names and the tests behind them mirror GetWhereArg one for one;
            // only_validStock gets no parameter because its clause compares against a constant.
            List<SqlParameter> result = new List<SqlParameter>();
            string paraValue = "";

            //柜台
            if (conditions.ContainsKey("counter_id") && !string.IsNullOrEmpty(conditions["counter_id"].ToObject<string>().Trim()))
            {
                if (conditions["counter_id"].ToObject<string>().Trim() != EJxcCxConst.INoVal.GetEnumInt().ToString())
                {
                    paraValue = conditions["counter_id"].ToObject<string>().Trim();
                    result.Add(new SqlParameter("@counter_id", paraValue));
                }

            }
            paraValue = "";

            //商品大类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paraValue = conditions["item_clsno"].ToObject<string>().Trim();
                result.Add(new SqlParameter("@item_clsno", paraValue));
            }
            paraValue = "";
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paraValue = conditions["item_brand"].ToObject<string>().Trim();
                result.Add(new SqlParameter("@item_brand", paraValue));

            }
            paraValue = "";
            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paraValue = conditions["branch_no"].ToObject<string>().Trim();
                result.Add(new SqlParameter("@branch_no", paraValue));
            }
            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes the LIKE a prefix match, e.g. input "A01" becomes "A01%",
                // which matches A0123 but not BA01.
                paraValue = conditions["item_no"].ToObject<string>().Trim() + "%";
                result.Add(new SqlParameter("@item_no", paraValue));
            }
            paraValue = "";
            //年份
            if (conditions.ContainsKey("slt_year") && !string.IsNullOrEmpty(conditions["slt_year"].ToObject<string>().Trim()))
            {
                paraValue = conditions["slt_year"].ToObject<string>().Trim();
                result.Add(new SqlParameter("@slt_year", paraValue));

            }
            paraValue = "";
            //季节
            if (conditions.ContainsKey("slt_season") && !string.IsNullOrEmpty(conditions["slt_season"].ToObject<string>().Trim()))
            {
                // The INoVal season value adds no parameter, matching the skipped clause in
                // GetWhereArg.
                if (conditions["slt_season"].ToObject<string>().Trim() != EJxcCxConst.INoVal.GetEnumInt().ToString())
                {
                    paraValue = conditions["slt_season"].ToObject<string>().Trim();
                    result.Add(new SqlParameter("@slt_season", paraValue));
                }

            }
            return result;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public RmCounterItemSetAppService()
            : base()
        { }

    }
}
