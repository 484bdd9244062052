/*
 * Produces a row-by-row report of luggage deposit and pickup records, with names, item details and
 * stock dates joined in, by filling in the hooks of BaseReportAppService. GetSqlString builds the
 * row query and its WHERE clause from the caller's conditions, and GetParams builds the matching
 * SQL parameters. Both methods test each condition key the same way (present and non-blank after
 * trimming), so every @name placed in the SQL has a parameter, and a blank filter adds neither a
 * clause nor a parameter. GetSumSqlString supplies the total column, and GetDefaultSort supplies
 * the default order. RptLuggageQueryDetailDTO receives one row per result, with property names
 * matching the SELECT aliases.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    ///　行李管理明细查询AppService
    /// </summary>
    public class RptLuggageQueryDetailAppService : BaseReportAppService<RptLuggageQueryDetailDTO>
    {
        private ISysSettingService sysSetSrv = new SysSettingService();

        

        /// <summary>
        /// 获取需要统计的列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The report total is the summed quantity. No money column is totalled here.
            return "SUM(limit_qty) AS limit_qty";
        }

        protected override string GetDefaultSort()
        {
            // Rows default to ordering by luggage flow number.
            return "flow_no";
        }

        /// <summary>
        /// 行查询：行李寄存/提货的每一行（列同 RptLuggageQueryQty，不汇总），{0} 为条件
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} is later replaced by the whole WHERE clause or by nothing. The sell_way CASE
            // turns code 'A' into 寄存 and 'B' into 提货, and any other value, NULL included, into 完结.
            // For produce_date and valid_date, a row with a non-blank barcode takes the first
            // stock row at the same branch and barcode. That stock row's item_no is the
            // combination item linked through t_bd_item_combsplit with combine_sta '4' if one
            // exists, and otherwise the row's own item_no. A row without a barcode falls back to
            // the left-joined stock row. CONVERT style 121 truncated to varchar(10) yields
            // yyyy-mm-dd text.
            string sql = @"
            SELECT  t_rm_tend_luggage_info.flow_no,   
                         t_rm_tend_luggage_info.branch_no, 
                         t_bd_branch_info.branch_name as branch_name,
                         t_rm_tend_luggage_info.item_no,       
                         t_rm_tend_luggage_info.limit_qty,   
                         t_rm_tend_luggage_info.oper_id,   
                         t_sys_operator.oper_name as oper_name,
                         t_rm_tend_luggage_info.oper_date, 
                         t_rm_tend_luggage_info.card_no,   
                         dbo.fn_getName_Tel_Show('0',t_rm_tend_luggage_info.cust_name) as cust_name,   
                         dbo.fn_getName_Tel_Show('1',t_rm_tend_luggage_info.cust_tel ) as cust_tel,   
                         t_rm_tend_luggage_info.memo,
                         t_rm_tend_luggage_info.other2,
                         (case  t_rm_tend_luggage_info.sell_way  when 'A' then '寄存'  when 'B' then '提货' else  '完结' end ) as  sell_way, 
                         t_bd_item_info.item_name,  
                         t_bd_item_info.item_subno, 
                         t_bd_item_info.item_clsno,
                         t_bd_item_cls.item_clsname  as item_clsname,
                         t_bd_item_info.item_brand,
                         t_bd_item_brand.item_brandname  as item_brandname,
                         t_bd_item_info.unit_no,
                         t_rm_tend_luggage_info.sale_man,
                         t_rm_saleman.sale_name,
                         t_rm_tend_luggage_info.item_barcode,
                         case when isnull(t_rm_tend_luggage_info.item_barcode,'')<>'' 
						 then 
						 convert(varchar(10),
						 (
						    select top 1 produce_date from t_im_barcode_stock m
							where  t_rm_tend_luggage_info.branch_no=m.branch_no
							and m.item_barcode = t_rm_tend_luggage_info.item_barcode
							and 
							m.item_no = 
						    isnull(
						       (select top 1 c.comb_item_no
								from t_bd_item_combsplit c inner join t_bd_item_info b 
								on c.comb_item_no = b.item_no and b.combine_sta = '4'
								where c.item_no = t_rm_tend_luggage_info.item_no
							    ),t_rm_tend_luggage_info.item_no)
					       ),121)
							
                         else
						   convert(varchar(10),t_im_barcode_stock.produce_date,121)
						 end as produce_date,
						 
						 
						 case when isnull(t_rm_tend_luggage_info.item_barcode,'')<>'' 
						 then 

						  convert(varchar(10),
						 (
						    select top 1 valid_date from t_im_barcode_stock m
							where  t_rm_tend_luggage_info.branch_no=m.branch_no
							and m.item_barcode = t_rm_tend_luggage_info.item_barcode
							and 
							m.item_no = 
						    isnull(
						       (select top 1 c.comb_item_no
								from t_bd_item_combsplit c inner join t_bd_item_info b 
								on c.comb_item_no = b.item_no and b.combine_sta = '4'
								where c.item_no = t_rm_tend_luggage_info.item_no
							    ),t_rm_tend_luggage_info.item_no)
					       ),121)

                         else
						   convert(varchar(10),t_im_barcode_stock.valid_date,121)
						 end as valid_date
            FROM t_rm_tend_luggage_info  
            left join t_bd_item_info  on (t_rm_tend_luggage_info.item_no = t_bd_item_info.item_no)
            left join t_rm_saleman on t_rm_tend_luggage_info.sale_man = t_rm_saleman.sale_id
            left join t_im_barcode_stock on t_rm_tend_luggage_info.item_no=t_im_barcode_stock.item_no and t_rm_tend_luggage_info.branch_no=t_im_barcode_stock.branch_no and t_rm_tend_luggage_info.item_barcode=t_im_barcode_stock.item_barcode
            LEFT JOIN t_bd_branch_info ON t_rm_tend_luggage_info.branch_no = t_bd_branch_info.branch_no
            LEFT JOIN t_sys_operator ON t_rm_tend_luggage_info.oper_id = t_sys_operator.oper_id
            LEFT JOIN t_bd_item_cls ON t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno
            LEFT JOIN t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
            {0}";
            // Collects " AND ..." fragments in the order filters are checked, and these are
            // wrapped in a single WHERE at the end.
            StringBuilder builder = new StringBuilder();
            // This test has to stay identical to the one in GetParams, or @beginDate would be
            // referenced without being supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.oper_date <= @endDate ");
            }
            // 其余条件都以 LIKE 比较（GetParams 加了 %）
            string[][] likes =
            {
                new[] { "flow_no", "t_rm_tend_luggage_info.flow_no" }, new[] { "branch_no", "t_rm_tend_luggage_info.branch_no" },
                new[] { "oper_id", "t_rm_tend_luggage_info.oper_id" }, new[] { "item_no", "t_bd_item_info.item_no" },
                new[] { "item_clsno", "t_bd_item_info.item_clsno" }, new[] { "item_brand", "t_bd_item_info.item_brand" },
                new[] { "other2", "t_rm_tend_luggage_info.other2" }, new[] { "card_no", "t_rm_tend_luggage_info.card_no" },
                new[] { "cust_tel", "t_rm_tend_luggage_info.cust_tel" }, new[] { "sell_way", "t_rm_tend_luggage_info.sell_way" },
                new[] { "item_barcode", "t_rm_tend_luggage_info.item_barcode" }
            };
            // Each pair is a condition key and the column it filters, and the key doubles as the
            // parameter name. Filters on t_bd_item_info columns drop rows whose item has no
            // item-info match, because the left-joined value is then NULL.
            foreach (string[] like in likes)
            {
                // A whitespace-only value is treated as absent because it is trimmed before the
                // emptiness check.
                if (conditions.ContainsKey(like[0]) && !string.IsNullOrEmpty(conditions[like[0]].ToObject<string>().Trim()))
                {
                    // For example, key card_no with value "88" appends " AND
                    // t_rm_tend_luggage_info.card_no LIKE @card_no", and GetParams binds "88%".
                    builder.AppendFormat(" AND {0} LIKE @{1}", like[1], like[0]);
                }
            }
            // The access restriction text is appended after the user filters, so it ends up inside
            // the same WHERE clause.
            builder.Append(new RptProfitAnalysisBranchNoGroupAppService().GrantWhere("t_rm_tend_luggage_info.branch_no", "t_bd_item_info", currentOperId, currentBranchNo, isAreaLogin, currentAreaNo));
            // "1=1" lets every fragment start with AND. With no filters and an empty restriction,
            // {0} becomes an empty string and the query has no WHERE at all.
            return string.Format(sql, builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder) : "");
        }

        /// <summary>
        /// 获取Sql参数列表
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>返回sql</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A parameter is added only for a key that is present with non-blank text. Blank or
            // missing filters add nothing.
            List<SqlParameter> sqlParam = new List<SqlParameter>();

            // Mirrors the presence test in GetSqlString, so a parameter exists exactly when the
            // clause using it was emitted.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The token is converted a second time, as a nullable date, independently of the
                // text check above.
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // A non-empty beginDate that does not convert to a date falls back to 1900-01-01.
                DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }

                // Because the SQL uses >=, rows stamped exactly at this instant are included.
                sqlParam.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // The same non-blank test guards conversion as for beginDate.
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                // A non-empty endDate that does not convert to a date leaves the upper bound at
                // 9999-01-01.
                DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (date.HasValue)
                {
                    // An end date of today or later with a cut-off time uses that time as the
                    // bound. An earlier date is extended to 23:59:59 of that day.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // The caller's cut-off time is used unchanged as the upper bound, so rows
                        // after it are excluded even on the current day.
                        endDate = time.Value;
                    }
                    else
                    {
                        // The SQL compares with <=, so a bare date at 00:00 would otherwise keep
                        // only rows stamped at midnight. Adding 23:59:59 to a 00:00 value covers
                        // the rest of that day. The hours are added to whatever time the value
                        // already carries.
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlParam.Add(new SqlParameter("@endDate", endDate));
            }
            // Every text filter gets a trailing "%", so the query must compare these with LIKE to
            // get prefix matching. Under "=" the "%" would be matched literally.
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // The parameter name must equal the condition key, because GetSqlString writes
                // @key. For example, input " A01 " is trimmed and bound as "A01%".
                sqlParam.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty(conditions["other2"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@other2", conditions["other2"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            // Phone and card filters are prefix matches as well, so a partial leading number finds
            // every customer that starts with it.
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@cust_tel", conditions["cust_tel"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>().Trim()))
            {
                // The filter applies to the stored code, not to the mapped text in the SELECT, so
                // "A" matches deposit rows and 寄存 matches nothing.
                sqlParam.Add(new SqlParameter("@sell_way", conditions["sell_way"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            // The list order does not matter because SqlParameter values are bound by name.
            return sqlParam;
        }
    }
    /// <summary>
    /// 行李管理明细查询DTO
    /// </summary>
    public class RptLuggageQueryDetailDTO : BaseReportDTO
    {
        // 门店
        public string branch_no { get; set; }
        /// <summary>
        /// Filled from t_bd_branch_info through a left join, so it is null when the branch has no
        /// info row.
        /// </summary>
        public string branch_name { get; set; }
        // 行李编码
        public string flow_no { get; set; }
        //商品代码
        public string item_no { get; set; }
        // 商品名称
        public string item_name { get; set; }
        // 商品子码
        public string item_subno { get; set; }
        //行李类型
        public string sell_way { get; set; }
        // 数量
        public decimal? limit_qty { get; set; }
        // 单位  
        public string unit_no { get; set; }
        /// <summary>
        /// Decides where produce_date and valid_date come from: a non-blank barcode triggers the
        /// per-row stock lookup in the query.
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// Dates here are kept as text, unlike oper_date, which uses the shared date converter.
        /// </summary>
        public string produce_date { get; set; }
        /// <summary>
        /// Same yyyy-mm-dd text form as produce_date, and null when no stock row matches.
        /// </summary>
        public string valid_date { get; set; }
        //针对行李需求 增加行李 复核控台后台销售人员  复核员  保管人  客户编号/卡号  姓名 电话
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string oper_id { get; set; }
        /// <summary>
        /// Filled from t_sys_operator by oper_id, and null when no operator matches.
        /// </summary>
        public string oper_name { get; set; }
        public string sale_man { get; set; }
        /// <summary>
        /// Looked up in t_rm_saleman where sale_id equals sale_man.
        /// </summary>
        public string sale_name { get; set; }
        public string card_no { get; set; }
        /// <summary>
        /// Holds the result of dbo.fn_getName_Tel_Show with flag '0', not the raw stored name.
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        /// Holds the result of dbo.fn_getName_Tel_Show with flag '1', while the cust_tel filter
        /// compares against the raw stored column.
        /// </summary>
        public string cust_tel { get; set; }        
        // 商品类型
        public string item_clsno { get; set; }
        /// <summary>
        /// Resolved through the item's class number, so it is null when the item or its class row
        /// is missing.
        /// </summary>
        public string item_clsname { get; set; }
        // 品牌
        public string item_brand { get; set; }
        /// <summary>
        /// Resolved from t_bd_item_brand through the item's brand code.
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// Can be filtered as a prefix match like the other text filters.
        /// </summary>
        public string other2 { get; set; }
        /// <summary>
        /// Returned as stored, and no filter applies to it.
        /// </summary>
        public string memo { get; set; }
    }
}
