using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员销售类报表（销售流水 a、商品 b、会员 c、会员机构 bd）的查询条件：每个参数一个条件，会员/门店权限同会员分商品汇总报表
    /// </summary>
    internal static class VipSaleReportWhere
    {
        private static readonly Dictionary<string, string> Filters = new Dictionary<string, string>
        {
            { "@beginDate", "a.oper_date >= @beginDate" },
            { "@endDate", "a.oper_date <= @endDate" },
            { "@branch_no", "a.branch_no LIKE @branch_no" },
            { "@vipbranch_no", "c.branch_no LIKE @vipbranch_no" },
            { "@item_no", "a.item_no LIKE @item_no" },
            { "@item_clsno", "b.item_clsno LIKE @item_clsno" },
            { "@item_brand", "b.item_brand LIKE @item_brand" },
            { "@oper_id", "a.oper_id LIKE @oper_id" },
            { "@sale_man", "a.sale_man LIKE @sale_man" },
            { "@card_no", "c.card_no LIKE @card_no" },
            { "@card_id", "c.card_id LIKE @card_id" },
            { "@card_type", "c.card_type LIKE @card_type" },
            { "@mobile", "c.mobile LIKE @mobile" },
            { "@branch_clsno", "a.branch_no IN (SELECT branch_no FROM t_bd_branch_info WHERE branch_no=a.branch_no and branch_clsno like @branch_clsno)" },
        };

        /// <summary>按参数追加条件；消费金额上下限（@min_money/@max_money）比较合计的 sale_money，追加到外层条件 outer</summary>
        public static void Append(StringBuilder where, StringBuilder outer, IEnumerable<SqlParameter> parameters)
        {
            foreach (SqlParameter p in parameters)
            {
                if (p.ParameterName == "@min_money" || p.ParameterName == "@max_money")
                {
                    outer.Append(p.ParameterName == "@min_money" ? " AND sale_money >= @min_money" : " AND sale_money <= @max_money");
                }
                else
                {
                    where.Append(" AND ").Append(Filters[p.ParameterName]);
                }
            }
        }

        /// <summary>按参数追加条件，filters 中的条件先于上表（同名参数在一类报表中指别的列时）</summary>
        public static void Append(StringBuilder where, IEnumerable<SqlParameter> parameters, Dictionary<string, string> filters)
        {
            foreach (SqlParameter p in parameters)
            {
                where.Append(" AND ").Append(filters.ContainsKey(p.ParameterName) ? filters[p.ParameterName] : Filters[p.ParameterName]);
            }
        }

        /// <summary>
        /// 储值消费的商品行：储值卡（SAV，非专项储值，同储值消费按单报表）付款的单据的销售流水 a，会员 c 为付款卡、bd 为其机构、
        /// b 为商品、f 为条码；每行的储值付款额按该行金额占单据金额的比例分摊（同品牌对账报表分摊付款额的算法）
        /// </summary>
        internal const string SavePayFrom = @"FROM t_rm_saleflow a
    INNER JOIN (SELECT flow_no, pay_card, sale_amount, SUM(CASE sell_way WHEN 'A' THEN pay_amount ELSE -pay_amount END) AS pay_amount
        FROM t_rm_payflow WHERE pay_way = 'SAV' AND memo NOT LIKE '专项%' GROUP BY flow_no, pay_card, sale_amount) p ON p.flow_no = a.flow_no
    INNER JOIN t_bd_item_info b ON b.item_no = a.item_no
    LEFT JOIN t_rm_vip_info c ON c.card_id = p.pay_card
    LEFT JOIN t_bd_branch_info bd ON bd.branch_no = c.branch_no
    LEFT JOIN t_bd_item_barcode f ON f.item_barcode = a.item_barcode";

        internal const string SavePayAmount = "round((CASE WHEN isnull(p.sale_amount,0) = 0 THEN 0 ELSE a.sale_money / p.sale_amount END) * isnull(p.pay_amount,0),4)";

        /// <summary>储值消费商品报表的条件（导购、发卡门店、推荐人为会员的，同储值消费按单报表）</summary>
        internal static readonly Dictionary<string, string> SavePayFilters = new Dictionary<string, string>
        {
            { "@fakabranch_no", "c.branch_no LIKE @fakabranch_no" },
            { "@item_barcode", "a.item_barcode LIKE @item_barcode" },
            { "@mobile", "c.mobile = @mobile" },
            { "@sale_man", "c.sale_id LIKE @sale_man" },
            { "@sale_id", "c.sale_id LIKE @sale_id" },
            { "@referrer_no", "c.referrer_id = @referrer_no" },
            { "@sale_flag_id", "c.sale_id = @sale_flag_id" },
        };

        /// <summary>
        /// 会员与销售门店权限：branchs 为操作员可查机构，cardTypes 为区域营销管理的卡类型，
        /// limitSaleBranch 为不可查看其他门店的会员消费（vip_otherbranch_qty=0）
        /// </summary>
        public static void AppendGrant(StringBuilder where, Dictionary<string, JToken> conditions, string branchs, string cardTypes,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, bool limitSaleBranch, bool isBranchHeader)
        {
            string underHeader = " IN( select branch_no from t_bd_branch_info where branch_header = " + branchs + " or (trade_type = '1' and branch_no =" + branchs + ") )";
            bool vipOnly = conditions["IsVipOnly"].ToObject<string>().Trim() == "1";
            if (currentBranchNo == "0000" && !isAreaLogin)
            {
                return;
            }
            if (!string.IsNullOrEmpty(cardTypes))
            {
                where.Append(" and c.card_type in (" + cardTypes + ") ");
            }
            else if (currentBranchNo == "0000")
            {
                where.Append(string.IsNullOrEmpty(branchs) ? " AND 1=2" : " AND left(c.branch_no,4) IN(" + branchs + ")");
            }
            else if (currentBranchTradeType == "1")
            {
                where.Append(vipOnly ? " AND c.branch_no" + underHeader : " AND ( bd.isviponly='0' or c.branch_no" + underHeader + ")");
            }
            else
            {
                where.Append(vipOnly ? " AND bd.isviponly='1' AND c.branch_no IN(" + branchs + ")" : " AND bd.isviponly='0'");
            }
            if (limitSaleBranch || vipOnly)
            {
                where.Append(string.IsNullOrEmpty(branchs) ? " AND 1=2" : " AND left(a.branch_no,4)" + (isBranchHeader ? underHeader : " IN(" + branchs + ")"));
            }
        }
    }
}
