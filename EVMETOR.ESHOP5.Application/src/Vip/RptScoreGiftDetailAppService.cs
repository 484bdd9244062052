/*
 * Builds the SQL for two member gift-redemption reports over t_rm_vip_good_flow. The detail report
 * returns one row per redemption, with item, member, branch and barcode data. The summary report
 * groups redemptions by card and item and sums the quantities. In each service, GetSqlString turns
 * optional condition keys and the operator's branch grants into a WHERE clause, and GetParams
 * supplies a SqlParameter for every @name that clause can contain. GetSumSqlString and
 * GetDefaultSort hand the base report class a totals expression and an ordering over the output
 * column aliases.
 */
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员领礼明细表
    /// </summary>
    public class RptScoreGiftDetailAppService : BaseReportAppService<RptScoreGiftDetailDTO>
    {
        /// <summary>
        /// Used only to ask IsVipManageByAreaActive for a card-type list that, when non-empty,
        /// replaces branch-based member filtering; each service instance creates its own in the
        /// constructor.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptScoreGiftDetailAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The tables are comma-joined, so every join predicate lives in the WHERE clause built
            // below. REPLACE with CHAR(9) strips tab characters from the flow's item_no so it can
            // equal b.item_no. The correlated subqueries yield NULL color, size or season names
            // when no code row matches. The {0} placeholder receives the WHERE text through
            // string.Format.
            var sql = @"
SELECT  a.flow_no ,
        a.branch_no ,
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name ,
        a.card_id ,
        d.card_no AS vip_no ,
        dbo.fn_getName_Tel_Show('0',d.vip_name) as vip_name ,
        REPLACE(a.item_no,CHAR(9),'') as item_no,
        CONVERT(INT,a.item_num) AS item_num ,        
        ISNULL(a.vip_num, 0) AS vip_num ,
        a.oper_date ,
        a.memo ,
        b.item_name ,b.item_picture,
        a.item_barcode,
        f.color_id,
        f.size_id,
        (select color_name from t_bd_color_code co where co.color_id=f.color_id )as color_name, 
        (select size_name from t_bd_size_code si where si.size_id=f.size_id )as size_name, 
        b.year_no,
        b.season_no,
        (select season_name from t_bd_season_code se where se.season_id = b.season_no ) as season_name,
        a.oper_id ,
        dbo.fn_get_oper_name(a.oper_id) AS oper_name ,
        b.item_clsno ,
        dbo.fn_get_cls_name(b.item_clsno) AS item_clsname ,
        b.item_brand ,
        dbo.fn_get_brand_name(b.item_brand) AS item_brandname
FROM    t_rm_vip_good_flow a ,
        t_bd_item_info b ,
        t_rm_vip_info d,
        t_bd_branch_info bd, 
        t_bd_item_barcode f 
{0}";

            // The join predicates are always appended, so the builder is never empty and the "
            // WHERE 1=1 " prefix is always emitted; the leading AND of each fragment relies on
            // that prefix.
            var sb = new System.Text.StringBuilder();
            // Dropping any of these four predicates turns the comma join into a cross product over
            // that table. The barcode join also means a redemption whose item_barcode has no row
            // in t_bd_item_barcode does not appear in this report.
            sb.Append(" AND a.card_id = d.card_id");
            sb.Append(" AND REPLACE(a.item_no,CHAR(9),'') = b.item_no");
            sb.Append(" AND bd.branch_no = d.branch_no");
            sb.Append(" AND a.item_barcode = f.item_barcode");
            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // GetParams binds @beginDate as given, or as 1900-01-01 when the token parses to
                // null.
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The bound @endDate is stretched to 23:59:59 of the chosen day, or cut to the
                // supplied time for today or later, so the whole end day is included.
                sb.Append(" AND a.oper_date <= @endDate ");
            }

            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // This is a prefix match, because GetParams appends % to the trimmed value; for
                // example, "A12" becomes "A12%".
                sb.Append(" AND a.card_id LIKE @card_id");
            }

            //会员号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // Matches the member's card_no, not the flow's card_id, again as a prefix.
                sb.Append(" AND d.card_no LIKE @card_no");
            }

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Filters on the branch recorded on the redemption row (a.branch_no), not on the
                // member's home branch (d.branch_no).
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }

            //会员手机号
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                // Prefix match on the member's mobile field.
                sb.Append(" AND d.mobile LIKE @mobile");
            }

            //会员卡状态
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                // LIKE with a trailing % makes a status value match every status that begins with
                // it.
                sb.Append(" AND  d.card_status like @card_status");
            }

            //商品条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Prefix match on the redeemed barcode itself.
                sb.Append(" AND  (a.item_barcode like @item_barcode)");
            }

            //颜色分类   
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Exact equality; GetParams adds no wildcard for color_id, size_id, season_id or
                // referrer_no.
                sb.Append(" AND  (f.color_id = @color_id)");
            }

            //尺码分类   
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (f.size_id = @size_id)");
            }

            //年份        
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (b.year_no like @year_no)");
            }

            //季度
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (b.season_no = @season_id)");
            }

            //销售员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sale_man condition key filters the member's sale_id column.
                sb.Append(" AND d.sale_id LIKE @sale_man");
            }
            //推荐人
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                // Exact match on the member's referrer_id.
                sb.Append(" AND d.referrer_id = @referrer_no");
            }

            //加上权限
            if (currentOperId!="1001")
            {
                // Permission filters are added only when the operator id differs from "1001". For
                // "1001", none of the following is appended. Listbr is spliced verbatim into the
                // SQL, both inside IN(...) lists and after "=" in the branch_header subqueries.
                var Listbr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // When sale_flag is true, the only member restriction from this block is sale_id
                // equal to the sale_id condition, and the card-type and branch rules below are
                // skipped. ToObject<bool> throws if the token cannot be read as a boolean.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // JToken's string form is embedded inside single quotes. Doubling each quote
                    // keeps an apostrophe in the value inside the literal.
                    var saleId = string.Format("{0}", conditions.ContainsKey("sale_id") ? conditions["sale_id"] : "").Replace("'", "''");
                    sb.AppendFormat(" and( d.sale_id = '{0}' ) ", saleId);
                }
                else
                {
                    // A non-empty result is a list inserted as-is into card_type IN (...).
                    // Whenever it is non-empty, it takes precedence over the branch checks in both
                    // branches below.
                    var cardTypeName = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" with an area login applies rules in order: the card-type list
                    // first, then members whose home branch's first four characters appear in
                    // Listbr, and otherwise no rows at all.
                    if (currentBranchNo == "0000" && (isAreaLogin != false))
                    {
                        if (!String.IsNullOrEmpty(cardTypeName))
                        {
                            sb.Append(" and d.card_type in (" + cardTypeName + ") ");
                        }
                        else if (!string.IsNullOrEmpty(Listbr))
                        {
                            sb.Append(" AND left(d.branch_no,4) IN(" + Listbr + ")");
                        }
                        else
                        {
                            // 1=2 makes the query return nothing instead of leaving members
                            // unrestricted when there is neither a card-type list nor any granted
                            // branch.
                            sb.Append(" AND 1=2");
                        }
                    }
                    else
                    {
                        // For branch "0000" without an area login, this block adds nothing, and
                        // the later block is skipped as well. Such an operator therefore gets no
                        // member or branch restriction here.
                        if (currentBranchNo != "0000")//总部
                        {
                            if (!String.IsNullOrEmpty(cardTypeName))  //按区域卡不在判断门店
                            {
                                // With a card-type list, member filtering is by card type only,
                                // and isviponly and trade type are not consulted.
                                sb.Append(" and d.card_type in (" + cardTypeName + ") ");
                            }
                            else if (currentBranchTradeType == "1")
                            {
                                //总店(公用会员)
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    // For a branch with trade type "1" and IsVipOnly "0": members
                                    // of branches flagged isviponly='0' are included, plus members
                                    // whose home branch is headed by Listbr or is Listbr itself
                                    // with trade_type '1'. The IsVipOnly key must be present,
                                    // because the dictionary indexer throws when it is missing.
                                    sb.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + Listbr + " or (trade_type = '1' and branch_no =" + Listbr + ") ) )");
                                }
                                else
                                {
                                    // With IsVipOnly other than "0", only the members of the
                                    // headed branches and of Listbr itself remain, and the
                                    // isviponly='0' alternative is dropped.
                                    sb.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + Listbr + " or (trade_type = '1' and branch_no =" + Listbr + ") )");
                                }
                            }
                            else if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                // For other trade types with IsVipOnly "0", only members whose
                                // home branch is flagged isviponly='0' are kept, and no branch
                                // list is applied here.
                                sb.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                // Otherwise both conditions hold together: the home branch must be
                                // flagged isviponly='1' and must appear in Listbr.
                                sb.Append(" AND bd.isviponly='1'");
                                sb.Append(" AND d.branch_no IN(" + Listbr + ")");
                            }
                        }
                    }
                }

                //总经理或者分公司【权限内】加限制
                if (!(currentBranchNo == "0000" && isAreaLogin == false))
                {
                    //总经理或者分公司【权限内】加限制
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0").Equals("0") || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // This block runs unless the operator is on branch "0000" without an area
                        // login. It applies when the vip_otherbranch_qty setting is "0" (the
                        // default when unset) or IsVipOnly is "1". It limits the redemption
                        // branch, through the first four characters of a.branch_no, to the grants.
                        // For example, a.branch_no "000312" is tested as "0003".
                        if (!string.IsNullOrEmpty(Listbr))
                        {
                            // For a chain head, the redemption branch must belong to a branch
                            // headed by Listbr or be Listbr itself with trade_type '1'. For other
                            // branches it must appear in Listbr directly.
                            if (IsBranchHeader(currentBranchNo)) //如果是连锁总店
                            {
                                sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + Listbr + " or (trade_type = '1' and branch_no =" + Listbr + ") )");
                            }
                            else
                            {
                                sb.Append(" AND left(a.branch_no,4) IN(" + Listbr + ")");
                            }
                        }
                        else
                        {
                            // With no granted branches, 1=2 again yields an empty report instead
                            // of an unfiltered one.
                            sb.Append(" AND 1=2");
                        }
                    }
                }
            }


            //得到查询条件
            var where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            //得到查询sql
            var lastSql = string.Format(sql, where);
            // The WHERE text is inserted into the template by string.Format, so a literal brace
            // added to the template would make the formatting throw.
            return lastSql;
        }
        /// <summary>
        /// Sums the item_num and vip_num output aliases of the SELECT; renaming either alias there
        /// breaks this expression.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(item_num) AS item_num,SUM(vip_num) AS vip_num";
        }


        /// <summary>
        /// Mirrors GetSqlString's condition tests key by key. The time argument, when given,
        /// becomes the end bound for an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();
            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A null parsed value keeps the 1900-01-01 default, so the lower bound is
                // effectively open.
                DateTime? d1 = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (d1 != null)
                {
                    dtBegin = (DateTime)d1;
                }
                list.Add(new SqlParameter("@beginDate", dtBegin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d2 = conditions["endDate"].ToObject<DateTime?>();
                // The 9999-01-01 fallback leaves the upper bound effectively open when the end
                // date parses to null.
                DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (d2 != null)
                {
                    // An end date on or after today's date, with a time supplied, uses that time
                    // as the cut-off. Otherwise the date is moved to 23:59:59 of the same day, so
                    // an end date of day D includes redemptions up to D 23:59:59.
                    if (Convert.ToDateTime(d2) >= DateTime.Now.Date && time != null)
                        dtEnd = (DateTime)time;
                    else
                        dtEnd = ((DateTime)d2).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                list.Add(new SqlParameter("@endDate", dtEnd));
            }

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match; for example,
                // "0003" becomes "0003%" and matches "000312".
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            //会员号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {

                list.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            //会员手机号
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {

                list.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            //会员卡状态
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }

            //商品条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            //颜色分类   
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // No wildcard is added because the SQL compares color_id with "=".
                list.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            //尺码分类   
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            //年份        
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Year uses a prefix pattern like the other LIKE filters.
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季度
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            //销售员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // Bound for the d.sale_id LIKE filter; this is a different key from the sale_id
                // that the permission block embeds directly.
                list.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            // The referrer value is bound unchanged, for the exact "=" comparison.
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<string>().Trim()));
            }
            return list;
        }
        /// <summary>
        /// The sort uses output aliases of the detail SELECT, so vip_no refers to d.card_no.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return  "card_id asc,vip_no asc";
        }
    }
    /// <summary>
    /// The property names match the detail SELECT's column aliases. item_num is an int because the
    /// SQL converts it with CONVERT(INT, ...).
    /// </summary>
    public class RptScoreGiftDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员号
        /// </summary>
        public string vip_no { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string vip_name { get; set; }   
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 兑换积分
        /// </summary>
        public int? item_num { get; set; }
        /// <summary>
        /// 兑换价格
        /// </summary>
        public decimal? vip_num { get; set; }
        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 兑换日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 所属门店
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// Holds the name looked up from the first four characters of the redemption's branch_no.
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// Free-text memo copied from the redemption flow row.
        /// </summary>
        public string memo { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// The barcode and variant fields come from the t_bd_item_barcode join and the code-table
        /// subqueries. The name fields are null when no code row matches.
        /// </summary>
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string size_id { get; set; }
        public string color_name { get; set; }
        public string size_name { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }

    }


    /// <summary>
    /// 会员领礼汇总 带中建统计
    /// </summary>
    public class RptScoreGiftSumAppService : BaseReportAppService<RptScoreGiftSumDTO>
    {
        /// <summary>
        /// Serves the same role as in the detail service and is likewise created per instance.
        /// </summary>
        private IVipSettingService _sysVipSet;

        public RptScoreGiftSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// Applies the same member, date and branch filters as the detail report. It has no
        /// barcode, color, size, year or season filters and no barcode table join.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows are grouped by card, member number and name, cleaned item_no, item name and
            // card type. item_picture is taken through MAX because it is not grouped. For example,
            // two redemptions of one item by one card with item_num 1 and 2 give a single row with
            // item_num 3. ISNULL treats missing quantities as 0 in the sums.
            var sql = @"
SELECT  a.card_id ,
        d.card_no ,dbo.fn_getName_Tel_Show('0',d.vip_name) as card_name ,
        REPLACE(a.item_no,CHAR(9),'') as item_no,
        b.item_name ,item_picture=max(b.item_picture),
        dbo.fn_get_card_type_name(d.card_type) AS type_name ,
        SUM(ISNULL(a.vip_num, 0)) AS vip_num ,
        SUM(ISNULL(a.item_num, 0)) AS item_num
FROM    t_rm_vip_good_flow a ,
        t_bd_item_info b ,
        t_rm_vip_info AS d,
		t_bd_branch_info as bd 
{0}
GROUP BY a.card_id ,
        d.card_no ,d.vip_name,
        REPLACE(a.item_no,CHAR(9),''),
        b.item_name ,
        d.card_type ";

            // As in the detail report, the fragments start with AND and rely on the " WHERE 1=1 "
            // prefix added later.
            var sb = new System.Text.StringBuilder();

            sb.Append(" AND a.card_id = d.card_id");
            sb.Append(" AND REPLACE(a.item_no,CHAR(9),'') = b.item_no");
            // There is no barcode join here, so redemptions whose barcode has no t_bd_item_barcode
            // row still count in the summary even though the detail report omits them.
            sb.Append(" AND bd.branch_no = d.branch_no");

            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.oper_date <= @endDate ");
            }

            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.card_id LIKE @card_id");
            }

            //会员号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.card_no LIKE @card_no");
            }

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.branch_no LIKE @branch_no");
            }

            //会员手机号
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.mobile LIKE @mobile");
            }

            //会员卡状态
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  d.card_status like @card_status");
            }

            //销售员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.sale_id LIKE @sale_man");
            }
            //推荐人
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND d.referrer_id = @referrer_no");
            }

            //加上权限
            if (currentOperId != "1001")
            {
                // These permission rules repeat the detail report's line for line. A change to one
                // service must be made in the other, or the two reports will cover different
                // members.
                var Listbr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    var saleId = string.Format("{0}", conditions.ContainsKey("sale_id") ? conditions["sale_id"] : "").Replace("'", "''");
                    sb.AppendFormat(" and( d.sale_id = '{0}' ) ", saleId);
                }
                else
                {
                    var cardTypeName = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && (isAreaLogin != false))
                    {
                        if (!String.IsNullOrEmpty(cardTypeName))
                        {
                            sb.Append(" and d.card_type in (" + cardTypeName + ") ");
                        }
                        else if (!string.IsNullOrEmpty(Listbr))
                        {
                            sb.Append(" AND left(d.branch_no,4) IN(" + Listbr + ")");
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }
                    }
                    else
                    {
                        if (currentBranchNo != "0000")//总部
                        {
                            if (!String.IsNullOrEmpty(cardTypeName))  //按区域卡不在判断门店
                            {
                                sb.Append(" and d.card_type in (" + cardTypeName + ") ");
                            }
                            else if (currentBranchTradeType == "1")
                            {
                                //总店(公用会员)
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    sb.Append(" AND ( bd.isviponly='0' or d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + Listbr + " or (trade_type = '1' and branch_no =" + Listbr + ") ) )");
                                }
                                else
                                {
                                    sb.Append(" AND d.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + Listbr + " or (trade_type = '1' and branch_no =" + Listbr + ") )");
                                }
                            }
                            else if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                sb.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                sb.Append(" AND bd.isviponly='1'");
                                sb.Append(" AND d.branch_no IN(" + Listbr + ")");
                            }
                        }
                    }
                }


                //总经理或者分公司【权限内】加限制
                if (!(currentBranchNo == "0000" && isAreaLogin == false))
                {
                    //总经理或者分公司【权限内】加限制
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0").Equals("0") || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(Listbr))
                        {
                            if (IsBranchHeader(currentBranchNo)) //如果是连锁总店
                            {
                                sb.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + Listbr + " or (trade_type = '1' and branch_no =" + Listbr + ") )");
                            }
                            else
                            {
                                sb.Append(" AND left(a.branch_no,4) IN(" + Listbr + ")");
                            }
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }
                    }
                }
            }

            //得到查询条件
            var where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            //得到查询sql
            var lastSql = string.Format(sql, where);
            // The grouped SQL is returned with the WHERE clause placed before its GROUP BY.
            return lastSql;
        }
        /// <summary>
        /// Sums the already-aggregated per-group item_num and vip_num aliases, which gives the same
        /// totals as summing the raw rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(item_num) AS item_num,SUM(vip_num) AS vip_num";
        }

        /// <summary>
        /// Binds only the parameters that the summary SQL can reference; it carries no barcode,
        /// color, size, year or season parameters.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();
            //日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d1 = conditions["beginDate"].ToObject<DateTime?>();
                DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (d1 != null)
                {
                    dtBegin = (DateTime)d1;
                }
                list.Add(new SqlParameter("@beginDate", dtBegin));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d2 = conditions["endDate"].ToObject<DateTime?>();
                DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (d2 != null)
                {
                    if (Convert.ToDateTime(d2) >= DateTime.Now.Date && time != null)
                        dtEnd = (DateTime)time;
                    else
                        dtEnd = ((DateTime)d2).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                list.Add(new SqlParameter("@endDate", dtEnd));
            }

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            //会员号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {

                list.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            //会员手机号
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {

                list.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }

            //会员卡状态
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim() + "%"));
            }

            //销售员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("referrer_no") && !string.IsNullOrEmpty(conditions["referrer_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<string>().Trim()));
            }
            return list;
        }
        /// <summary>
        /// The sort uses card_no, the alias this SELECT gives the member number, instead of the
        /// detail report's vip_no.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,card_no asc";
        }
    }
    /// <summary>
    /// 会员领礼明细(按会员合计)
    /// </summary>
    public class RptScoreGiftSumDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public string card_name { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 兑换积分
        /// </summary>
        public int? item_num { get; set; }
        /// <summary>
        /// 兑换价格
        /// </summary>
        public decimal? vip_num { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }

        /// <summary>
        /// 会员类型
        /// </summary>
        public string type_name { get; set; }
    }

    
}
