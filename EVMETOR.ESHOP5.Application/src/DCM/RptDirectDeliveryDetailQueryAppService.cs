/*
 * Builds the detail report of approved direct-delivery sheets, one row per sheet line and barcode,
 * as parameterized SQL Server text. GetParams turns the incoming filter values into SqlParameters,
 * and GetSqlString adds a WHERE clause for each filter that references the matching parameter. The
 * two methods must stay in step: a clause naming a parameter that was never added makes the
 * command fail. GetSumSqlString supplies the totals expression, and GetDefaultSort supplies the
 * default ordering key. Outgoing (DO) and incoming (DI) figures sit in separate column sets, so
 * one result set carries both directions.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Detail query for direct deliveries. Beyond the usual filters it adds barcode, memo, year and
    /// exact-match season, color and size.
    /// </summary>
    public class RptDirectDeliveryDetailQueryAppService : RptDirectDeliveryBaseAppService<RptDirectDeliveryDetailQueryDTO>
    {
        /// <summary>
        /// A new settings service instance is created for each instance of this report service.
        /// </summary>
        EVMETOR.ESHOP5.Domain.Admin.Contract.ISysSettingService sysSetSrv = new EVMETOR.ESHOP5.Domain.Admin.Implement.SysSettingService();
        /// <summary>
        /// Only the seven quantity and amount measures are totalled; prices, tax and descriptive
        /// columns are left out of the totals row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The aliases must match the result column names of the base query so the totals row
            // binds to the same fields.
            return @"SUM(do_qty) AS do_qty,SUM(dolarge_qty) AS dolarge_qty,SUM(do_amt) AS do_amt,
                     SUM(di_qty) AS di_qty,SUM(dilarge_qty) AS dilarge_qty,SUM(di_amt) AS di_amt,SUM(saleTotal) AS saleTotal";
        }

        /// <summary>
        /// Default ordering key, meaning the branch_no result column that GetSqlString produces
        /// from LEFT(m.branch_no, 4).
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
        /// <summary>
        /// Each filter key that is present and not blank after trimming adds exactly one parameter;
        /// blank or missing keys add nothing, so the list can be empty apart from what
        /// AddLoginBranchParam adds. Most text filters get a trailing % so the SQL LIKE does a
        /// prefix match, for example " AB12 " becomes "AB12%".
        /// </summary>
        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<System.Data.SqlClient.SqlParameter> returnParams = new List<System.Data.SqlClient.SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The same token is read again as a nullable DateTime, after the blank check above
                // has been done on its string form.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Lower fallback bound, used only when the conversion yields no value.
                DateTime dtbegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dtbegin = beginDate.Value;
                }

                // The parameter is added whenever the key passed the blank check, whether it holds
                // the parsed date or the fallback.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@beginDate", dtbegin));
            }

            //终止日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Upper fallback bound, used only when the conversion yields no value.
                DateTime dtend = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // The comparison uses the server's local date. A cutoff time applies only when
                    // the end date is today or later; otherwise the bound is 23:59:59 of the end
                    // day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // The caller-supplied cutoff replaces the end-of-day bound, so rows after
                        // that moment are excluded even though they fall on the end date.
                        dtend = time.Value;
                    }
                    else
                    {
                        // An end date at midnight becomes 23:59:59 of the same day, so every
                        // work_date on that day up to the last whole second passes "<= @endDate".
                        dtend = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // Added under the same condition that GetSqlString tests before emitting
                // "m.work_date <= @endDate".
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@endDate", dtend));
            }

            //门店名称
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the sending branch; "0101" becomes "0101%" and also matches
                // longer codes such as "010101".
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //收货门店名称
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                // d_branch_no is the receiving branch and, like branch_no, is matched as a prefix.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Sheet number prefix; a partial number lists every sheet starting with it.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item number prefix, compared against i.item_no.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //商品类别编码
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Category code prefix, so a parent category code also picks up codes that extend
                // it.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Brand code prefix.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            //单据类型
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Sheet type prefix: "D" becomes "D%" and matches both DO and DI rows, while "DO"
                // matches only outgoing rows.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim() + "%"));
            }

            //备注
            if (conditions.ContainsKey("memo") && !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                // Memo is matched only from its start, not anywhere inside the text.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@memo", conditions["memo"].ToObject<string>().Trim() + "%"));
            }

            //条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Barcode prefix, compared against the barcode-quantity rows rather than the item
                // master.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // Year prefix, applied through LIKE to i.year_no.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season, color and size have no trailing %, so they match only when the SQL
                // compares them for equality or the user supplies wildcards.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            //颜色
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                // Exact color code, compared with "=" in GetSqlString.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            //尺码
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                // Exact size code, compared with "=" in GetSqlString.
                returnParams.Add(new System.Data.SqlClient.SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            // Called after the filters, so whatever parameter the base class adds for the login
            // branch goes into the same list that is returned.
            AddLoginBranchParam(returnParams);
            // The caller gets the parameters in the order they were added; since they are named,
            // the order does not affect binding.
            return returnParams;
        }

        /// <summary>
        /// 已审核直配出（DO）/入（DI）单按条码逐行列出：数量取单据条码数量，大单位数量按进货规格折算，
        /// 金额 = 数量 × 单价，吊牌金额 = 数量 × 售价；分店与数据权限同直送调货类别统计报表
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Tables are joined with commas, so every join condition lives in the WHERE text that
            // replaces {0}. Because string.Format fills that placeholder, any literal brace added
            // to this SQL must be doubled. Large-unit quantity divides by purchase_spec only when
            // it is above 1, for example qty 24 with spec 12 gives 2.0000, while a spec of 1, zero
            // or below keeps the raw qty. saleTotal treats a null sale_price as 0. Only one of the
            // do_ and di_ column sets is non-zero on any row.
            string tmpSql = @" 
SELECT  LEFT(m.branch_no, 4) AS branch_no ,
        branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,
        LEFT(m.d_branch_no, 4) AS d_branch_no ,
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,
        m.sheet_no , m.voucher_no , m.oper_date , m.oper_id , dbo.fn_get_oper_name(m.oper_id) AS oper_name , m.memo ,
        i.item_no , i.item_name , i.item_subno , i.item_clsno ,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = i.item_clsno ) AS item_clsname ,
        i.item_brand , ( SELECT item_brandname FROM t_bd_item_brand WHERE item_brand = i.item_brand ) AS item_brandname ,
        i.item_size , i.unit_no , i.year_no , i.season_no , sn.season_name ,
        bq.item_barcode , bc.color_id , bc.size_id , cc.color_name , sc.size_name ,
        CONVERT(VARCHAR(10), d.produce_date, 121) AS produce_date ,
        CASE m.trans_no WHEN 'DO' THEN bq.qty ELSE 0 END AS do_qty ,
        CASE WHEN m.trans_no <> 'DO' THEN 0 WHEN i.purchase_spec = 1 OR i.purchase_spec <= 0 THEN bq.qty ELSE CONVERT(NUMERIC(16,4), bq.qty / i.purchase_spec) END AS dolarge_qty ,
        CASE m.trans_no WHEN 'DO' THEN bq.qty * d.valid_price ELSE 0 END AS do_amt ,
        CASE m.trans_no WHEN 'DI' THEN bq.qty ELSE 0 END AS di_qty ,
        CASE WHEN m.trans_no <> 'DI' THEN 0 WHEN i.purchase_spec = 1 OR i.purchase_spec <= 0 THEN bq.qty ELSE CONVERT(NUMERIC(16,4), bq.qty / i.purchase_spec) END AS dilarge_qty ,
        CASE m.trans_no WHEN 'DI' THEN bq.qty * d.valid_price ELSE 0 END AS di_amt ,
        d.valid_price , d.sale_price , bq.qty * ISNULL(d.sale_price, 0) AS saleTotal , d.tax ,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=i.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=i.pro_code2) as pro_code2,
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=i.pro_code3) as pro_code3,
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=i.pro_code4) as pro_code4,
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=i.pro_code5) as pro_code5,
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=i.pro_code6) as pro_code6
FROM    t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info e ,
        t_bd_item_info i LEFT JOIN t_bd_season_code sn ON sn.season_id = i.season_no ,
        t_im_sheet_barcode_qty bq , t_bd_item_barcode bc , t_bd_size_code sc , t_bd_color_code cc
WHERE 1=1 {0}";

            // These join predicates come before any filter; without them the comma-joined tables
            // would form a cross product.
            var where = new StringBuilder();
            where.Append(" AND m.sheet_no = d.sheet_no");
            where.Append(" AND m.approve_flag = '1'");
            where.Append(" AND ((m.trans_no = 'DO' AND ( LEFT(m.branch_no, 4)  = e.branch_no )) OR (m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = e.branch_no) ) ");
            where.Append(" AND d.item_no = i.item_no");
            where.Append(" AND bq.sheet_no = d.sheet_no AND bq.item_no = d.item_no");
            where.Append(" AND bc.item_barcode = bq.item_barcode AND bc.item_no = bq.item_no");
            where.Append(" AND sc.size_id = bc.size_id AND cc.color_id = bc.color_id");
            // HasCondition must accept exactly the keys for which GetParams added a parameter, or
            // the query refers to an undeclared @beginDate.
            if (HasCondition(conditions, "beginDate")) where.Append(" AND m.work_date >= @beginDate ");
            // Pairs with the @endDate bound computed in GetParams, including the cutoff-time case.
            if (HasCondition(conditions, "endDate")) where.Append(" AND m.work_date <= @endDate ");
            // LIKE works with the trailing % added in GetParams to give a prefix match on the
            // full, untruncated branch code.
            if (HasCondition(conditions, "branch_no")) where.Append(" AND m.branch_no LIKE @branch_no");
            if (HasCondition(conditions, "d_branch_no")) where.Append(" AND m.d_branch_no LIKE @d_branch_no");
            if (HasCondition(conditions, "sheet_no")) where.Append(" AND m.sheet_no LIKE @sheet_no");
            if (HasCondition(conditions, "item_no")) where.Append(" AND i.item_no LIKE @item_no");
            if (HasCondition(conditions, "item_clsno")) where.Append(" AND i.item_clsno LIKE @item_clsno");
            if (HasCondition(conditions, "item_brand")) where.Append(" AND i.item_brand LIKE @item_brand");
            // Matches against the raw trans_no, so a prefix such as "D" keeps both directions.
            if (HasCondition(conditions, "trans_no")) where.Append(" AND m.trans_no LIKE @trans_no");
            if (HasCondition(conditions, "memo")) where.Append(" AND m.memo LIKE @memo");
            // Filters bq rather than bc; the join above makes their barcodes equal.
            if (HasCondition(conditions, "item_barcode")) where.Append(" AND bq.item_barcode LIKE @item_barcode");
            if (HasCondition(conditions, "year_no")) where.Append(" AND i.year_no LIKE @year_no");
            // The season_id parameter is compared against the item's season_no column.
            if (HasCondition(conditions, "season_id")) where.Append(" AND i.season_no = @season_id");
            if (HasCondition(conditions, "color_id")) where.Append(" AND bc.color_id = @color_id");
            // Color and size filter the barcode row, so one item can show up with only some of its
            // barcodes.
            if (HasCondition(conditions, "size_id")) where.Append(" AND bc.size_id = @size_id");

            // Permission clauses are appended last, to the same builder, so they land inside {0}
            // together with the joins and filters.
            AppendDirectDeliveryGrant(where, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // "WHERE 1=1" lets every appended clause begin with AND, even when no filter was
            // given.
            return string.Format(tmpSql, where);
        }
    }
}
