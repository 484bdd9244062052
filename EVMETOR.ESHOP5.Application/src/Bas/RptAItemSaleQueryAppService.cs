/*
 * Produces a grouped retail sales-detail report limited to items whose combine_sta is 'A', with
 * one subtotal group per sell_way. GetSqlString builds the detail SELECT and appends one WHERE
 * fragment for each filter that is present. GetParams builds the matching SqlParameter for each of
 * those filters. Both decide presence with the same test (HasCondition mirrors GetParams), which
 * keeps every @name in the SQL paired with exactly one parameter. The sum and grouping overrides
 * then name the output columns of that SELECT, so their column names must follow its aliases.
 */
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using System.Data.SqlClient;
using System;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALVINO.Mall.Service;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 零售汇总表
    /// </summary>
    public class RptAItemSaleQueryAppService : BaseGroupReportAppService<RptAItemSaleQueryDTO>
    {

        /// <summary>
        /// The totals here must list the same columns as GetSumDictionary.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The summed names are the aliases produced by GetSqlString, not the raw table columns
            // sale_qnty and sale_money. The sums therefore add the signed values, where return
            // lines already count as negative.
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(source_amt) AS source_amt,SUM(in_amt) AS in_amt";
        }

        /// <summary>
        /// Each key is an output column name mapped to the SUM over the same alias. The keys must
        /// match the aliases in GetSumSqlString and in GetSqlString, or a total would point at a
        /// column that does not exist.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>()
            {
                {"sale_qty", new SumExpression("SUM(sale_qty)")},{"sale_amt", new SumExpression("SUM(sale_amt)")},
                {"source_amt", new SumExpression("SUM(source_amt)")},{"in_amt", new SumExpression("SUM(in_amt)")}
            };
        }
        /// <summary>
        /// Most text filters get "%" appended for a prefix LIKE match; sell_way and pos_no are
        /// passed exactly.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameters are added only for keys that are present and non-blank after trimming, so
            // an empty conditions dictionary yields an empty list and an unfiltered query.
            List<SqlParameter> result = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A present string that converts to no date falls back to 1900-01-01, so the
                // filter keeps its parameter but matches everything.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime resultBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    resultBegin = beginDate.Value;
                }
                // Pairs with the "a.oper_date >= @beginDate" fragment that GetSqlString adds under
                // the same presence test.
                result.Add(new SqlParameter("@beginDate", resultBegin));
            }

            // endDate follows the same presence test as beginDate, but its bound is widened to
            // cover the whole chosen day.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // When endDate cannot be read, the fallback 9999-01-01 acts as an open upper
                // bound.
                DateTime resultEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    //对今天23:59:59秒的处理
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // When the chosen end date is today or later and the caller supplied a
                        // time, that time becomes the upper bound instead of 23:59:59 of the
                        // chosen day.
                        resultEnd = time.Value;
                    }
                    else
                    {
                        // Adds 23:59:59 to the given value. A midnight endDate therefore ends at
                        // 23:59:59 of that day, but an endDate carrying 08:00 would end at
                        // 07:59:59 on the next day.
                        resultEnd = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
                // Used by the "a.oper_date <= @endDate" fragment, so the end bound is inclusive.
                result.Add(new SqlParameter("@endDate", resultEnd));
            }

            // sheet_no is compared with a.flow_no. Input "0001" becomes LIKE '0001%', and any % or
            // _ typed by the user also acts as a wildcard.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch numbers match by prefix, so "0001" also matches branches such as
                // "000101".
                result.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // Item number matches by prefix against the sale line's item_no, not the item master.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            // Item name matches only from its start: "milk" finds "milk tea" but not "fresh milk".
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The SQL form for this parameter depends on the brand_one_level_6bit setting read in
            // GetSqlString: equality when it is "1", LIKE otherwise.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // The supplier filter is compared with the item's main_supcust column.
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            // sale_man is the salesperson code stored on the sale line, matched by prefix.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // Card number is read from the joined payment row (flow_id = 1), not from the sale
            // line.
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            // sell_way is compared with "=", so no "%" is added and the code must match exactly.
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim()));
            }
            // pos_no is compared exactly with characters five to eight of flow_no, so it must be
            // four characters to match anything.
            if (conditions.ContainsKey("pos_no") && !string.IsNullOrEmpty(conditions["pos_no"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@pos_no", conditions["pos_no"].ToObject<string>().Trim()));
            }
            // Barcode matches by prefix against the barcode recorded on the sale line.
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            // branch_clsno is the branch class from the joined branch row, matched by prefix.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                result.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The list order does not matter, because SqlClient binds parameters by name.
            return result;
        }

        /// <summary>
        /// 混售商品（combine_sta = 'A'）的销售流水，表、连接、条件与权限同销售流水报表；按 sell_way 分组小计
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Every fragment begins with " AND" so it can follow the fixed "WHERE 1=1" in the
            // final SQL. The combine_sta = 'A' restriction is always present, even with no
            // filters.
            var where = new System.Text.StringBuilder(" AND b.combine_sta = 'A'");
            // Each fragment is added only when HasCondition is true, the same test GetParams uses.
            // Without that pairing, SQL Server would reject a referenced @variable that has no
            // parameter.
            if (HasCondition(conditions, "beginDate")) where.Append(" AND a.oper_date >= @beginDate ");
            if (HasCondition(conditions, "endDate")) where.Append(" AND a.oper_date <= @endDate ");
            if (HasCondition(conditions, "sheet_no")) where.Append(" AND a.flow_no LIKE @sheet_no");
            if (HasCondition(conditions, "branch_no")) where.Append(" AND a.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "item_no")) where.Append(" AND a.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_name")) where.Append(" AND b.item_name LIKE @item_name");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND b.item_clsno LIKE @item_clsno");
            // With brand_one_level_6bit set to "1" the brand must match exactly; with the default
            // "0" it matches by prefix through LIKE.
            if (HasCondition(conditions, "item_brand"))
            {
                where.Append(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1" ? " AND b.item_brand = @item_brand" : " AND b.item_brand LIKE @item_brand");
            }
            if (HasCondition(conditions, "supcust_no")) where.Append(" AND b.main_supcust LIKE @supcust_no");
            if (HasCondition(conditions, "oper_id")) where.Append(" AND a.oper_id LIKE @oper_id");
            if (HasCondition(conditions, "sale_man")) where.Append(" AND (a.sale_man LIKE @sale_man)");
            // Because c is a LEFT JOIN, sales with no payment row have a NULL card_no and are
            // excluded once this filter is set.
            if (HasCondition(conditions, "card_no")) where.Append(" AND c.card_no LIKE @card_no");
            if (HasCondition(conditions, "sell_way")) where.Append(" AND a.sell_way=@sell_way");
            // For flow_no "12345678901", LEFT(...,8) gives "12345678" and RIGHT(...,4) gives
            // "5678", which is compared with @pos_no.
            if (HasCondition(conditions, "pos_no")) where.Append(" AND RIGHT(LEFT(a.flow_no,8),4)=@pos_no");
            if (HasCondition(conditions, "item_barcode")) where.Append(" AND  (a.item_barcode like @item_barcode)");
            if (HasCondition(conditions, "branch_clsno")) where.Append(" AND d.branch_clsno LIKE @branch_clsno");

            // The grant list is spliced straight into IN(...) clauses below, so it must already be
            // valid SQL list syntax.
            string grant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" and operators with the super-grant flag skip every branch
            // restriction below.
            if (currentOperId != "1001" && !_grantSrv.SuperGrant_flag(currentOperId))
            {
                // An empty grant list adds 1=2, so no rows return. Outside branch "0000", a branch
                // header sees the first four characters of branch_no checked against branches
                // headed by a granted branch, or granted branches of trade_type '1'. Any other
                // branch sees only its granted list. At "0000", an area login gets granted
                // branches minus trade_type '1', and otherwise branches with a non-"0000" header
                // or trade_type '1' are excluded.
                if (string.IsNullOrEmpty(grant))
                {
                    where.Append(" AND 1=2");
                }
                else if (currentBranchNo != "0000")
                {
                    where.Append(IsBranchHeader(currentBranchNo)
                        ? " AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header IN(" + grant + ") or (trade_type = '1' and branch_no IN(" + grant + ")) )"
                        : " AND left(a.branch_no,4) IN(" + grant + ")");
                }
                else if (isAreaLogin)
                {
                    where.Append(" AND left(a.branch_no,4) IN(" + grant + ")");
                    where.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                }
                else
                {
                    where.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                }
            }

            // CheckDataGrant returns whether the operator has data rights and, through the out
            // values, which kind applies and the code list used below.
            Domain.Admin.Contract.DataRightType dataRight;
            string value;
            bool isGrant = CheckDataGrant(currentOperId, out dataRight, out value);
            // Applies only when price data authorization is on. No grant adds 1=2. A brand right
            // matches the full brand when the 6-bit setting is "1", and otherwise its first two or
            // first one characters. A category right matches the first two or one characters of
            // item_clsno. The value list fills every {0}.
            if (UsePriceDataAuthorization())
            {
                if (!isGrant)
                {
                    where.Append(" AND 1=2");
                }
                else if (dataRight == Domain.Admin.Contract.DataRightType.BrandDataRight)
                {
                    where.AppendFormat(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1"
                        ? " AND (b.item_brand IN({0})) " : " AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", value);
                }
                else if (dataRight == Domain.Admin.Contract.DataRightType.CategoryDataRight)
                {
                    where.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", value);
                }
            }

            // Branch "0000", or a branch for which GetIsSupVisible returns "1", sees supplier
            // names. Otherwise the column shows the literal '****'.
            bool allowViewSup = currentBranchNo == "0000" || new Domain.Bas.Implement.BranchService().GetIsSupVisible(currentBranchNo) == "1";
            // {0} is the WHERE fragments, {1} the supplier-name expression, and {2} to {7} pair
            // sell-way codes with their descriptions, since an enum formats as its member name.
            // Quantity and amount are negative for B and D and positive for A and C. source_amt
            // and in_amt are negative only for B. Discount is sale_price / source_price, for
            // example 8 / 10 = 0.8, and it is 0 when the source price is 0.
            return string.Format(@"
SELECT  flow_no=a.flow_no , branch_no=a.branch_no , branch_name=d.branch_name , oper_date=a.oper_date ,
        item_no=a.item_no , item_name=b.item_name , item_size=b.item_size , unit_no=b.unit_no ,
        item_subno=b.item_subno , item_clsno=b.item_clsno , item_clsname=cls.item_clsname ,
        item_brand=brand.item_brand , item_brandname=brand.item_brandname ,
        supcust_no=b.main_supcust , sup_name={1} ,
        sell_way = ( CASE a.sell_way
                    WHEN  '{2}' THEN '{3}'
                    WHEN  '{4}' THEN '{5}'
                    WHEN  '{6}' THEN '{7}'
                    END ) ,
        sale_qty = ( CASE a.sell_way WHEN 'A' THEN a.sale_qnty WHEN 'B' THEN -( a.sale_qnty ) WHEN 'C' THEN a.sale_qnty WHEN 'D' THEN -( a.sale_qnty ) END ) ,
        sale_price = a.sale_price ,
        sale_amt = ( CASE a.sell_way WHEN 'A' THEN a.sale_money WHEN 'B' THEN -( a.sale_money ) WHEN 'C' THEN a.sale_money WHEN 'D' THEN -( a.sale_money ) END ) ,
        source_price=a.source_price ,
        source_amt=ISNULL(( a.source_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END )),0),
        in_price= a.in_price,
        in_amt=a.in_price * ( CASE a.sell_way WHEN 'B' THEN -sale_qnty ELSE sale_qnty END ),
        discount =( CASE a.source_price WHEN 0 THEN 0 ELSE ( a.sale_price / a.source_price )END ),
        spec_name=( CASE ISNULL(a.spec_flag, '')
            WHEN 'pc' THEN '议价'
            WHEN 'pd' THEN '手工折扣'
            WHEN 'pv' THEN '会员价'
            WHEN '' THEN ( CASE WHEN LEN(ISNULL(a.plan_no, '')) > 0 THEN '方案促销' ELSE '' END )
            ELSE ''
          END ) ,
        a.item_barcode , produce_date=a.produce_date , valid_date=a.valid_date ,
        vip_no=c.card_id , card_no=c.card_no , vip_name=dbo.fn_getName_Tel_Show('0',ISNULL(i.vip_name, '')) ,
        oper_id=a.oper_id , oper_name=o.oper_name , sale_man=a.sale_man , sale_name=ISNULL(sale.sale_name, '默认营业员') ,
        memo=a.memo ,
        ret_memo=( CASE a.sell_way
            WHEN 'B' THEN ( SELECT TOP ( 1 ) code_name FROM t_bd_base_code WHERE type_no = 'RT' AND code_id = ISNULL(a.memo, '') )
            ELSE ''
          END ) ,
        pro_code1 = s1.code_name, pro_code2 = s2.code_name, pro_code3 = s3.code_name,
        pro_code4 = s4.code_name, pro_code5 = s5.code_name, pro_code6 = s6.code_name
FROM    t_rm_saleflow a
        inner JOIN t_bd_item_info b ON b.item_no=a.item_no
        LEFT JOIN t_rm_payflow c ON a.flow_no = c.flow_no AND c.oper_id = a.oper_id AND c.flow_id = 1
        LEFT JOIN t_bd_branch_info d ON a.branch_no = d.branch_no
        LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
        LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
        LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
        LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
        LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
        LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6
        LEFT JOIN t_rm_vip_info i ON a.card_id = i.card_id
        LEFT JOIN t_sys_operator o ON a.oper_id = o.oper_id
        LEFT JOIN t_bd_supcust_info sup ON sup.supcust_no=b.main_supcust AND sup.supcust_flag='S'
        LEFT JOIN t_bd_item_brand brand ON brand.item_brand = b.item_brand
        LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=b.item_clsno
        LEFT JOIN t_rm_saleman sale ON sale.sale_id=a.sale_man
WHERE 1=1 {0}", where, allowViewSup ? "sup.sup_name" : "'****'",
                Rtm.ESellWay.A, Rtm.ESellWay.A.GetDescription(), Rtm.ESellWay.B, Rtm.ESellWay.B.GetDescription(), Rtm.ESellWay.C, Rtm.ESellWay.C.GetDescription());
        }

        /// <summary>条件存在且去空格后非空（与 GetParams 的判断相同）</summary>
        private static bool HasCondition(Dictionary<string, JToken> conditions, string key)
        {
            // The same presence test as GetParams; keeping the two identical is what pairs each
            // SQL fragment with its parameter.
            return conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
        }

        /// <summary>
        /// sell_way must appear in the group fields, the selected fields and the order fields
        /// alike, or the grouped SQL and its sort would disagree.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // The name refers to the sell_way alias of the detail SELECT, which holds the
            // description text rather than the stored code.
            List<string> lst = new List<string>() { "sell_way" };
            return lst;
        }

        /// <summary>
        /// Must stay the same list as GetGroupByFields so that each grouped column also appears in
        /// the grouped output.
        /// </summary>
        protected override List<string> GetSelectGroupByFields()
        {
            List<string> lst = new List<string>() { "sell_way" };
            return lst;
        }

        protected override List<string> GetOrderByFields()
        {
            // Must use the same field as the grouping, with the direction matching GetDefaultSort,
            // so that groups and detail rows sort alike.
            List<string> lst = new List<string>() { "sell_way desc" };
            return lst;
        }

        protected override string GetDefaultSort()
        {
            // Detail rows sort by sell_way descending, then by receipt number, so one receipt's
            // lines stay together.
            return "sell_way desc ,flow_no";
        }
    }


    /// <summary>
    ///零售汇总表 DTO
    /// </summary>
    public class RptAItemSaleQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 销售方式
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 门店编码
        /// </summary>
        public string  branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string  branch_name { get; set; }

        /// <summary>
        /// 小票号
        /// </summary>
        public string  flow_no { get; set; }

        /// <summary>
        /// 业务日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string  item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string  item_name { get; set; }

        /// <summary>
        /// 商品尺码
        /// </summary>
        public string  item_size { get; set; }

        /// <summary>
        /// 商品单位
        /// </summary>
        public string  unit_no { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        public decimal? source_price { get; set; }

        /// <summary>
        /// 原价金额
        /// </summary>
        public decimal? source_amt { get; set; }

        /// <summary>
        /// 进价
        /// </summary>
        public decimal? in_price { get; set; }

        /// <summary>
        /// 进价金额
        /// </summary>
        public decimal? in_amt { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string  item_barcode { get; set; }

        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 商品货号
        /// </summary>
        public string  item_subno { get; set; }

        /// <summary>
        /// 商品大类编码
        /// </summary>
        public string  item_clsno { get; set; }

        /// <summary>
        /// 商品大类名称
        /// </summary>
        public string  item_clsname { get; set; }

        /// <summary>
        /// 会员编码
        /// </summary>
        public string  vip_no { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string  card_no { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string  vip_name { get; set; }
        /// <summary>
        /// 经办人编码
        /// </summary>
        public string  oper_id { get; set; }

        /// <summary>
        /// 经办人姓名
        /// </summary>
        public string  oper_name { get; set; }

        /// <summary>
        /// 导购员编码
        /// </summary>
        public string  sale_man { get; set; }

        /// <summary>
        /// 导购员姓名
        /// </summary>
        public string  sale_name { get; set; }

        /// <summary>
        /// 商品品牌编码
        /// </summary>
        public string  item_brand { get; set; }

        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string  item_brandname { get; set; }

        /// <summary>
        /// 退货原因
        /// </summary>
        public string  ret_memo { get; set; }

        /// <summary>
        /// 折扣率
        /// </summary>
        public decimal? discount { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string  spec_name { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string  supcust_no { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string  sup_name { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string  memo { get; set; }

        /// <summary>
        /// 自定义属性1
        /// </summary>
        public string  pro_code1 { get; set; }

        /// <summary>
        /// 自定义属性2
        /// </summary>
        public string  pro_code2 { get; set; }

        /// <summary>
        /// 自定义属性3
        /// </summary>
        public string  pro_code3 { get; set; }

        /// <summary>
        /// 自定义属性4
        /// </summary>
        public string  pro_code4 { get; set; }

        /// <summary>
        /// 自定义属性5
        /// </summary>
        public string  pro_code5 { get; set; }

        /// <summary>
        /// 自定义属性6
        /// </summary>
        public string  pro_code6 { get; set; }

    }
}
