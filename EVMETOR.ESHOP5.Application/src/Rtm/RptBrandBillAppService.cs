/*
 * Produces a brand sales summary report by giving the base report service SQL text, a totals
 * expression, a default sort and the matching parameters. GetSqlString aggregates sale flow lines
 * per brand, branch, branch area and a derived sell-way label. It then adds a WHERE clause built
 * from the optional date, branch and brand conditions and from the operator's granted branches.
 * GetParams tests the same condition keys in the same way, so each @ placeholder put into the SQL
 * gets a parameter. RptBrandBillDTO holds one result row and is also used by the daily brand
 * report.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptBrandBillAppService : BaseReportAppService<RptBrandBillDTO>
    {
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The sell_way label uses the trimmed memo when it equals one of the listed memo
            // values; otherwise it maps C, B and D to their labels and anything else to the sale
            // label. The same expression is repeated in GROUP BY, so editing one copy means
            // editing the other. sale_money negates B and zeroes C, and sale_qty negates B only.
            // chg_amt shares each flow's CHG total by raw line money: a line of 30 in a flow with
            // sale_amount 120 and CHG total 2 gets round(30/120*2,4) = 0.5, and a zero or missing
            // sale_amount gives 0.
            string _sql = @" 
                        SELECT b.item_brand,b.item_brandname,ta.branch_clsno,tb.branch_no,tb.branch_name,ta.branch_clsname, 
                                ( CASE RTRIM(LTRIM(a.memo))
                                WHEN '储值卡充值' THEN '储值卡充值'
                                WHEN '储值卡批量充值' THEN '储值卡批量充值'
                                WHEN '储值卡项目充值' THEN '储值卡项目充值'
                                WHEN '挂账回款' THEN '挂账回款'
                                WHEN '充值卡充值' THEN '充值卡充值'
                                WHEN '充值卡项目充值' THEN '充值卡项目充值'
                                WHEN '充值卡退卡' THEN '充值卡退卡'
                                WHEN '订金' THEN '订金'
                                ELSE ( CASE a.sell_way
                                            WHEN 'C' THEN '赠送'
                                            WHEN 'B' THEN '退货'
                                            WHEN 'D' THEN '找零'
                                            ELSE '销售'
                                        END )
                                END ) AS sell_way ,
                                SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) AS sale_money ,
                                SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS sale_qty , 
                        sum(round((CASE WHEN isnull(payflow.sale_amount,0.00) = 0.00 THEN 0.00 else a.sale_money / payflow.sale_amount end) * isnull(payflow.pay_amount,0.00),4)) AS chg_amt,
                        SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -1 * a.sale_money ELSE a.sale_money END) - 
                        sum(round((CASE WHEN isnull(payflow.sale_amount,0.00) = 0.00 THEN 0.00 else a.sale_money / payflow.sale_amount end) * isnull(payflow.pay_amount,0.00),4)) as real_amt
                        FROM    t_rm_saleflow a with(nolock)

                        inner join t_bd_item_info t on t.item_no=a.item_no
                        inner join t_bd_item_brand b on t.item_brand=b.item_brand

                        left join t_bd_branch_info tb on tb.branch_no=a.branch_no
                        left join t_bd_branch_area ta on ta.branch_clsno=tb.branch_clsno
                        left JOIN (select flow_no,sale_amount,sum(pay_amount) as pay_amount from t_rm_payflow where pay_way='CHG' group by flow_no,sale_amount) payflow  ON a.flow_no=payflow.flow_no
                        {0} 
                        GROUP BY b.item_brand,b.item_brandname,
                                ( CASE RTRIM(LTRIM(a.memo))
                                WHEN '储值卡充值' THEN '储值卡充值'
                                WHEN '储值卡批量充值' THEN '储值卡批量充值'
                                WHEN '储值卡项目充值' THEN '储值卡项目充值'
                                WHEN '挂账回款' THEN '挂账回款'
                                WHEN '充值卡充值' THEN '充值卡充值'
                                WHEN '充值卡项目充值' THEN '充值卡项目充值'
                                WHEN '充值卡退卡' THEN '充值卡退卡'
                                WHEN '订金' THEN '订金'
                                ELSE ( CASE a.sell_way
                                            WHEN 'C' THEN '赠送'
                                            WHEN 'B' THEN '退货'
                                            WHEN 'D' THEN '找零'
                                            ELSE '销售'
                                        END )
                                END ),ta.branch_clsno,tb.branch_no,ta.branch_clsname,tb.branch_name
                            ";

            // Each condition is appended as an ' AND ...' clause; the whole list is later prefixed
            // with 'WHERE 1=1' and placed in the {0} slot, which sits before GROUP BY.
            StringBuilder sbWhere = new StringBuilder();

            // Style 20 cut to 10 characters gives the yyyy-mm-dd part of oper_date, and SQL Server
            // converts that text back to a datetime for the comparison. Each row therefore
            // compares as midnight of its day, and the begin bound includes that whole day.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  CONVERT(VARCHAR(10), a.oper_date, 20) >= @beginDate ");
            }
            // GetParams makes the end bound a moment within the end day (23:59:59 or the supplied
            // time), so rows of that day pass, because each compares as its midnight.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND CONVERT(VARCHAR(10), a.oper_date, 20) <= @endDate ");
            }

            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of the row's branch number are tested, as a
                // prefix match: GetParams appends '%', so an input of '00' becomes '00%'.
                sbWhere.Append(" AND LEFT(a.branch_no,4) LIKE @branch_no");
            }

            //品牌
            if (conditions.ContainsKey("brand_id") && !string.IsNullOrEmpty(conditions["brand_id"].ToObject<string>().Trim()))
            {
                // The brand filter is likewise a prefix match on item_brand, through the '%' that
                // GetParams appends.
                sbWhere.Append(" AND b.item_brand LIKE @brand_id");
            }

            // branchStr is spliced into the clauses below as SQL text, so its content becomes part
            // of the query: it is compared with = in the header and single-branch cases and placed
            // inside IN(...) in the area-login case.
            string branchStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator id '1001' skips the whole branch restriction and sees every branch; every
            // other operator falls into one of the cases below, based on the current branch and
            // the login type.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grant string adds 'AND 1=2' in each case below, which makes the
                    // query return no rows rather than unfiltered data.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        // For a branch that IsBranchHeader reports as a header, rows qualify from
                        // branches whose branch_header equals branchStr, or from the trade_type
                        // '1' branch whose number equals branchStr; any other branch sees only
                        // rows whose four-character prefix equals branchStr.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sbWhere.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchStr + " or (trade_type = '1' and branch_no =" + branchStr + ") )");
                        }
                        else
                        {
                            sbWhere.Append(" AND left(a.branch_no,4)=" + branchStr);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {

                    // Branch '0000' with area login: rows must come from the granted list, and
                    // trade_type '1' branches are excluded even when granted.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sbWhere.Append(" AND left(a.branch_no,4) IN(" + branchStr + ")");
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch '0000' without area login: branchStr only has to be non-empty and is
                    // not used in the clause, which excludes branches under a header other than
                    // '0000' as well as trade_type '1' branches.
                    if (!string.IsNullOrEmpty(branchStr))
                    {
                        sbWhere.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }

            // With no conditions and no restriction, such as operator '1001' with no filters, the
            // {0} slot gets an empty string and the query runs without a WHERE.
            string whereStr = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";

            string result = string.Format(_sql, whereStr);

            return result;
        }

        /// <summary>
        /// Totals expression for the report; each name refers to an alias of the main SELECT, and
        /// only its four numeric columns are summed.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(chg_amt) as chg_amt,SUM(real_amt) as real_amt";
        }

        /// <summary>
        /// 排序字段
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_brand";
        }

        /// <summary>
        /// 参数化查询
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // The key and emptiness tests mirror GetSqlString exactly. Changing a test in only one
            // place would leave a placeholder without a parameter, or would send a parameter the
            // SQL never uses.
            var sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the text converts to null, the begin bound falls back to the year-1900
                // constant, which lets every earlier row through.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime bDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue == true)
                {
                    bDate = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", bDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime eDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue == true)
                {
                    // For an end day of today or later, a supplied time becomes the whole end
                    // bound. Otherwise the end day is extended to 23:59:59, so a past day D
                    // becomes D 23:59:59. A null conversion keeps the year-9999 constant.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        eDate = time.Value;
                    }
                    else
                    {
                        eDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", eDate));
            }
            //门店编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed input with a trailing '%' forms the LIKE prefix pattern that
                // GetSqlString compares against the branch prefix.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("brand_id") && !string.IsNullOrEmpty(conditions["brand_id"].ToObject<string>().Trim()))
            {
                // The same trailing '%' turns the brand input into a prefix pattern, so 'AB'
                // matches every brand code starting with 'AB'.
                sqlParams.Add(new SqlParameter("@brand_id", conditions["brand_id"].ToObject<string>().Trim() + "%"));
            }
            return sqlParams;
        }
    }
    /// <summary>
    /// 品牌业绩汇总表-数据模型
    /// </summary>
    public class RptBrandBillDTO : BaseReportDTO
    {

        /// <summary>
        /// 商户区域
        /// </summary>		
        private string _branch_clsno;
        /// <summary>
        /// Filled from the area join, which is a left join, so a branch with no area record leaves
        /// this null.
        /// </summary>
        public string branch_clsno
        {
            get { return _branch_clsno; }
            set { _branch_clsno = value; }
        }

        /// <summary>
        /// 商户区域
        /// </summary>		
        private string _branch_clsname;
        public string branch_clsname
        {
            get { return _branch_clsname; }
            set { _branch_clsname = value; }
        }

        /// <summary>
        /// 门店编码
        /// </summary>		
        private string _branch_no;
        public string branch_no
        {
            get { return _branch_no; }
            set { _branch_no = value; }
        }

        /// <summary>
        /// 门店
        /// </summary>		
        private string _branch_name;
        public string branch_name
        {
            get { return _branch_name; }
            set { _branch_name = value; }
        }

        /// <summary>
        /// 营业员编码
        /// </summary>		
        private string _oper_id;
        public string oper_id
        {
            get { return _oper_id; }
            set { _oper_id = value; }
        }

        /// <summary>
        /// 营业员
        /// </summary>		
        private string _oper_name;
        public string oper_name
        {
            get { return _oper_name; }
            set { _oper_name = value; }
        }



        /// <summary>
        /// 销售方式
        /// </summary>		
        private string _sell_way;
        /// <summary>
        /// In the brand summary report this holds the label computed by the SQL CASE (memo text or
        /// mapped sell_way), not the raw code; the daily brand query selects no sell_way column.
        /// </summary>
        public string sell_way
        {
            get { return _sell_way; }
            set { _sell_way = value; }
        }

        /// <summary>
        /// 商品分类
        /// </summary>		
        private string _item_clsno;
        public string item_clsno
        {
            get { return _item_clsno; }
            set { _item_clsno = value; }
        }
        /// <summary>
        /// 商品类别名称
        /// </summary>		
        private string _item_clsname;
        public string item_clsname
        {
            get { return _item_clsname; }
            set { _item_clsname = value; }
        }

        /// <summary>
        /// 销售数量
        /// </summary>		
        private decimal? _sale_qty;
        public decimal? sale_qty
        {
            get { return _sale_qty; }
            set { _sale_qty = value; }
        }

        /// <summary>
        /// 销售金额
        /// </summary>		
        private decimal? _sale_money;
        /// <summary>
        /// In the brand summary this is net money, with returns negative and gifts zero; the daily
        /// brand query fills it from sell_way A rows only.
        /// </summary>
        public decimal? sale_money
        {
            get { return _sale_money; }
            set { _sale_money = value; }
        }

        /// <summary>
        /// 销售数量比
        /// </summary>		
        private decimal? _qty_percent;
        public decimal? qty_percent
        {
            get { return _qty_percent; }
            set { _qty_percent = value; }
        }

        /// <summary>
        /// 销售金额比
        /// </summary>		
        private decimal? _money_percent;
        public decimal? money_percent
        {
            get { return _money_percent; }
            set { _money_percent = value; }
        }

        /// <summary>
        /// 年月
        /// </summary>		
        private string _oper_date;
        public string oper_date
        {
            get { return _oper_date; }
            set { _oper_date = value; }
        }

        /// <summary>
        /// 品牌
        /// </summary>		
        private string _item_brand;
        public string item_brand
        {
            get { return _item_brand; }
            set { _item_brand = value; }
        }

        /// <summary>
        /// 品牌
        /// </summary>		
        private string _item_brandname;
        public string item_brandname
        {
            get { return _item_brandname; }
            set { _item_brandname = value; }
        }


        /// <summary>
        /// 退货金额
        /// </summary>		
        private decimal? _ret_money;
        /// <summary>
        /// ret_money, ret_qty, giv_qty, all_money and all_qty are selected only by the daily brand
        /// query.
        /// </summary>
        public decimal? ret_money
        {
            get { return _ret_money; }
            set { _ret_money = value; }
        }
        /// <summary>
        /// 退货数量
        /// </summary>		
        private decimal? _ret_qty;
        public decimal? ret_qty
        {
            get { return _ret_qty; }
            set { _ret_qty = value; }
        }
        /// <summary>
        /// 赠送数量
        /// </summary>		
        private decimal? _giv_qty;
        public decimal? giv_qty
        {
            get { return _giv_qty; }
            set { _giv_qty = value; }
        }
        /// <summary>
        /// 合计金额
        /// </summary>		
        private decimal? _all_money;
        public decimal? all_money
        {
            get { return _all_money; }
            set { _all_money = value; }
        }
        /// <summary>
        /// 合计数量
        /// </summary>		
        private decimal? _all_qty;
        public decimal? all_qty
        {
            get { return _all_qty; }
            set { _all_qty = value; }
        }
        /// <summary>
        /// 抹零金额
        /// </summary>		
        private decimal? _chg_amt;
        /// <summary>
        /// The row's share of its flows' CHG payments, allocated per line by sale money and rounded
        /// per line to four places before summing.
        /// </summary>
        public decimal? chg_amt
        {
            get { return _chg_amt; }
            set { _chg_amt = value; }
        }
        /// <summary>
        /// 实收金额
        /// </summary>		
        private decimal? _real_amt;
        /// <summary>
        /// Both queries compute this as the net sale money minus chg_amt.
        /// </summary>
        public decimal? real_amt
        {
            get { return _real_amt; }
            set { _real_amt = value; }
        }
    }
}
