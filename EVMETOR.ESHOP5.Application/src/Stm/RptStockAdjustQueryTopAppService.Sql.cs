/*
 * Builds the SQL and parameters for a detail listing of approved stock adjustment lines (trans_no
 * 'OO', approve_flag 1) between two dates. Each line is broken down by barcode and shows names for
 * its attribute codes, colour, size and season. GetSqlString appends one optional LIKE or equality
 * fragment per filled-in condition, then branch and data-right filters drawn from the login
 * context. GetParams uses the same key-present-and-not-blank tests, so every fragment that is
 * added has its parameter bound. @beginDate and @endDate are always bound because the fixed WHERE
 * needs them.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockAdjustQueryTopAppService : BaseReportAppService<RptStockAdjustQueryTopDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {


            // db_no '-' rows show negative quantity and amount. For example, barcode qty 3 at
            // valid_price 10 gives -3 and -30, while '+' gives 3 and 30. Any other db_no gives 0
            // for both and no direction label. Barcode rows come through a LEFT JOIN, so a line
            // with no barcode row has NULL bq.qty and its '+' or '-' quantity and amount are NULL.
            // Because bq.qty and the barcode are grouped, each barcode of a line stays a separate
            // row. item_picture is not grouped, so it is taken with max.
            StringBuilder revSql = new StringBuilder();
            // Table h is joined on the first four characters of the sheet's branch number, and the
            // permission filters below test its header and trade_type. {0} sits inside the WHERE,
            // before GROUP BY.
            revSql.Append(@"SELECT 
                            A.item_no,B.item_name,B.item_subno,B.item_size,B.unit_no,item_picture=max(b.item_picture),
                            dbo.fn_get_branch_name(m.branch_no) as branch_name,
                            m.sheet_no,--单号
                            dbo.fn_get_oper_name(m.order_man) as order_name,--业务员
                            reason=(select code_name from t_bd_base_code where type_no ='OO' and code_id=m.reason_no),--原因
                            a.valid_price,a.memo,
                            (case when m.db_no='-' then '出库' when m.db_no='+' then '入库' end) as db_no,
                            (case when m.db_no='-' then (bq.qty*-1) when m.db_no='+' then bq.qty else 0 end) as real_qty, --数量
                            (case when m.db_no='-' then (bq.qty*(A.valid_price*-1)) when m.db_no='+' then (bq.qty*(A.valid_price)) else 0 end) as sub_amt, --金额
                            a.produce_date,a.valid_date,
                            pro_code1 = isnull(s1.code_name,''), 
                            pro_code2 =  isnull(s2.code_name,''), 
                            pro_code3 =  isnull(s3.code_name,''), 
                            pro_code4 =  isnull(s4.code_name,''), 
                            pro_code5 =  isnull(s5.code_name,''), 
                            pro_code6 =  isnull(s6.code_name,''),
                            bq.item_barcode,clr.color_name,sz.size_name,ss.season_name,b.year_no 
                        FROM 
                            t_im_sheet_detail a join t_im_sheet_master m on a.sheet_no=m.sheet_no
                            join t_bd_item_info b on A.item_no = B.item_no
                            join t_bd_branch_info h on left(m.branch_no,4) = h.branch_no
                            LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=b.pro_code1
                            LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=b.pro_code2
                            LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=b.pro_code3
                            LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=b.pro_code4
                            LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=b.pro_code5
                            LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=b.pro_code6 
                            LEFT JOIN t_im_sheet_barcode_qty bq on bq.item_no=a.item_no AND  bq.sheet_no=a.sheet_no 
                            LEFT JOIN t_bd_item_barcode tb ON tb.item_no=bq.item_no AND tb.item_barcode=bq.item_barcode	    
	                        LEFT JOIN t_bd_color_code clr ON clr.color_id= tb.color_id
	                        LEFT JOIN t_bd_size_code sz ON sz.size_id=tb.size_id
	                        LEFT JOIN t_bd_season_code ss ON ss.season_id=b.season_no
                        WHERE  m.approve_flag = 1 and
                                  m.trans_no = 'OO' and
                                  m.work_date between @beginDate and @endDate 
                                {0}
                                  group by  bq.qty,a.valid_price,m.db_no,m.sheet_no,m.branch_no,m.order_man,m.reason_no
                            ,A.item_no,B.item_name,B.item_subno,B.item_size,B.unit_no,a.memo,a.produce_date,a.valid_date,
                            s1.code_name,s2.code_name,s3.code_name,s4.code_name,s5.code_name,s6.code_name,
                            bq.item_barcode,clr.color_name,sz.size_name,ss.season_name,b.year_no 
                                ");
            #region 选择条件
            // Every optional filter is added only when its key exists and its value is not null or
            // blank. The null-conditional Trim stops a JSON null from throwing.
            StringBuilder whereCondition = new StringBuilder();
            //门店号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // Like the other LIKE filters here, this gets a trailing '%' in GetParams and so
                // works as a prefix match.
                whereCondition.Append(" AND m.branch_no like @branch_no");
            }
            //货号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND a.item_no like @item_no");
            }
            //业务员
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND m.order_man like @order_man ");
            }
            //原因
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND m.reason_no like @reason_no ");
            }
            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND m.sheet_no like @sheet_no ");
            }
            //商品类别号
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND b.item_clsno like @item_clsno ");
            }
            //条形码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND  (bq.item_barcode like @item_barcode)");
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                whereCondition.Append(" AND  (b.year_no like @year_no)");
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // Season is compared with '=' and bound without a wildcard, so only an exact
                // season id matches.
                whereCondition.Append(" AND  (b.season_no = @season_id)");
            }
            //查询权限
            string permissionWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled because this value is concatenated into quoted SQL
            // literals further down.
            string safeBranchNo = currentBranchNo?.Replace("'", "''");
            // Operator "1001" gets no branch restriction.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // For an area login, permissionWhere goes straight into IN(...) as SQL text.
                    // Rows must also come from a branch headed by "0000" that is not trade_type
                    // '1'.
                    whereCondition.Append($" AND left(m.branch_no,4) IN({permissionWhere}) and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // For branch "0000" without area login, no granted list is used. Only the
                        // header and trade_type test on h applies.
                        whereCondition.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                    }
                    else
                    {
                        //当前登录门店为门店
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees the branches it heads, plus the trade_type '1'
                            // branch that has its own number.
                            whereCondition.Append(" and left(m.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' " +
                                "or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            // Any other branch sees only rows whose four-character branch prefix
                            // equals its own number.
                            whereCondition.Append(" and left(m.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }


            //数据权限
            #region 数据权限

            DataRightType dataRightType;
            string dataRightData;
            bool usePriceDataAuth = UsePriceDataAuthorization();
            // dataRightType and dataRightData are filled by CheckDataGrant, and they are read only
            // when price-data authorization is on and a grant exists.
            bool isBrandData = CheckDataGrant(currentOperId, out dataRightType, out dataRightData);
            if (usePriceDataAuth)
            {
                if (isBrandData)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // A system value of "1" matches item_brand exactly. Any other value,
                        // including the "0" default, matches on the first two or the first one
                        // characters.
                        var one_level_6bit_str = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (one_level_6bit_str == "1")
                        {
                            whereCondition.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightData);
                        }
                        else
                        {
                            whereCondition.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightData);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClass)
                    {
                        // Category rights match the first two or the first one characters of the
                        // item category code, with dataRightData spliced into IN(...) as literal
                        // text.
                        whereCondition.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightData);
                    }
                }
                else
                {
                    // With price-data authorization on but no grant, "1=2" makes the query return
                    // nothing.
                    whereCondition.Append((" AND 1=2"));
                }
            }
            #endregion

            // Only {0} is filled, so the template must hold no other braces. An empty filter set
            // leaves the fixed approve, trans and date conditions in place.
            string sql = string.Format(revSql.ToString(), whereCondition);
            return sql;

            #endregion

        }

        /// <summary>
        /// The begin and end dates are always added first, and the optional parameters follow in
        /// the same order as the filters.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ssp = new List<SqlParameter>();
            //报表查询时间为null时取默认值
            var begin_time = new DateTime(1900, 1, 1, 0, 0, 0);
            // A missing or blank date leaves these far-past and far-future defaults, which makes
            // the date range open on that side.
            var end_time = new DateTime(9999, 1, 1, 0, 0, 0);
            //前台传过来的查询时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? bt_tmp = conditions["beginDate"].ToObject<DateTime?>();
                if (bt_tmp.HasValue)
                    begin_time = bt_tmp.Value;
            }
            ssp.Add(new SqlParameter("@beginDate", begin_time));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? et_tmp = conditions["endDate"].ToObject<DateTime?>();
                if (et_tmp.HasValue)
                {
                    // If the end date is today or later and the caller passes a time, that time
                    // becomes the upper bound. Otherwise the end date is pushed to 23:59:59 of
                    // that day, so rows later that day are still included.
                    if (DateTime.Compare(et_tmp.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end_time = time.Value;
                    }
                    else
                    {
                        end_time = et_tmp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            ssp.Add(new SqlParameter("@endDate", end_time));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing '%' turns each LIKE in the query into a prefix match. For example,
                // a branch value "01" matches "0101" and "0102".
                ssp.Add(new SqlParameter("@branch_no", (conditions["branch_no"].ToObject<string>().Trim()) + "%"));
            }
            //货号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                ssp.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //业务员
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                ssp.Add(new SqlParameter("@order_man", (conditions["order_man"].ToObject<string>().Trim()) + "%"));
            }
            //原因
            if (conditions.ContainsKey("reason_no") && !string.IsNullOrEmpty(conditions["reason_no"].ToObject<string>()?.Trim()))
            {
                ssp.Add(new SqlParameter("@reason_no", (conditions["reason_no"].ToObject<string>().Trim()) + "%"));
            }
            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>()?.Trim()))
            {
                ssp.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            //商品类别号
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                ssp.Add(new SqlParameter("@item_clsno", (conditions["item_clsno"].ToObject<string>().Trim()) + "%"));
            }
            //条形码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>()?.Trim()))
            {
                ssp.Add(new SqlParameter("@item_barcode", (conditions["item_barcode"].ToObject<string>().Trim()) + "%"));
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                ssp.Add(new SqlParameter("@year_no", (conditions["year_no"].ToObject<string>().Trim()) + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>()?.Trim()))
            {
                // No wildcard is added here, matching the '=' comparison used for season.
                ssp.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // If a filter is added to GetSqlString without the same test here, its parameter is
            // missing and the query fails.
            return ssp;
        }
    }


}
