/*
 * Builds the SQL text and parameter list for a stock in/out report with one row per branch and
 * item brand, computed from the t_im_flow movement table. GetSqlString puts a WHERE clause into a
 * fixed aggregate query. That clause combines the request conditions, the operator's branch scope
 * and the brand or class data rights. GetParams supplies a named value for each placeholder the
 * clause uses, based on the same key tests. Any condition added to or removed from one method must
 * be added to or removed from the other in the same way.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// -------------------------------------------------------
    /// 功能摘要：商品进销存报表服务类-按品牌汇总
    /// 创建日期：2017/2/18
    /// -------------------------------------------------------
    /// </summary>
    public partial class RptStockInOutSummaryBrandAppService : BaseReportAppService<RptStockInOutSummaryBrandDTO>
    {

        /// <summary>
        /// Returns the finished brand-summary SQL. The WHERE clause is put together the same way as
        /// in the item-level report, and user values appear only as @-placeholders, with GetParams
        /// supplying their values.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Decides whether supplier names may be shown: true for branch "0000" or when
            // GetIsSupVisible returns "1".
            bool ishqBranch = false;
            BranchService branchSrv = new BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                ishqBranch = true;
            }

            // The only format placeholder is {0}, which takes the WHERE clause; any literal brace
            // added here must be doubled. In and out totals come from rows with db_no '+' and '-'.
            // Each average is amount divided by quantity, or 0 when the quantity is 0. For
            // example, out-rows of 3 at 5 and 1 at 9 give 24 / 4 = 6.00. Because the brand is
            // left-joined, items with no brand row are grouped under a null brand.
            string sql =
@"
            SELECT  b.branch_no ,
                    c.branch_name ,  
                    ABS(sum(case when b.db_no = '+' then b.real_qty else 0 end)) AS in_qty,
					ABS(round((case when sum(case when b.db_no = '+' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '+' then b.real_qty else 0 end) end),2)) AS in_avg_price,
                    ABS(round(sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end),2)) AS in_amt,						                    
					ABS(sum(case when b.db_no = '-' then b.real_qty else 0 end)) AS out_qty,
					ABS(round(sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end),2)) AS out_amt,
					ABS(round((case when sum(case when b.db_no = '-' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '-' then b.real_qty else 0 end) end),2)) AS out_avg_price,   					
                    brd.item_brand ,
                    brd.item_brandname
            FROM    t_im_flow b  with(nolock)
                    INNER JOIN t_bd_item_info a  ON b.item_no=a.item_no
                    left JOIN t_bd_branch_info c ON b.branch_no=c.branch_no
                    left join t_bd_item_brand brd on a.item_brand=brd.item_brand
                    LEFT JOIN t_bd_supcust_info s ON s.supcust_no=a.main_supcust AND s.supcust_flag='S'
                    {0}
                     group by b.branch_no ,c.branch_name,brd.item_brand ,
                    brd.item_brandname";

            // Every clause begins with " AND " so it can follow "WHERE 1=1". The item_stock clause
            // is always present.
            StringBuilder filter = new StringBuilder();

            // 非库存（服务）商品不能显示
            filter.Append(" AND a.item_stock = '1'");
            // 开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                filter.Append(" AND b.oper_date >= @beginDate ");
            }
            // 结束日期                      
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // GetParams either extends a past end date to 23:59:59 or caps it at the supplied
                // time.
                filter.Append(" AND b.oper_date <= @endDate ");
            }
            // 机构编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%", so this is a prefix match on the branch number. The other
                // LIKE filters, apart from the bracketed supplier form, work the same way.
                filter.Append(" AND b.branch_no LIKE @branch_no");
            }
            // 商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // A single item_no value is tested against both item_no and sheet_item.
                filter.Append(" AND (b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )");
            }
            // 商品类目
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.item_clsno LIKE @item_clsno");
            }
            // 商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.item_brand LIKE @item_brand");
            }
            // 供应商编码
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.main_supcust LIKE @supcust_no");
            }
            // 业务类型
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Rows with either of the two listed memo texts count as trans_no 'LP'. All other
                // rows must match trans_no exactly.
                filter.Append(" AND (case when (b.memo='会员兑换礼品' or b.memo='前台会员兑换礼品') then 'LP' else b.trans_no end)=@trans_no");
            }
            //商品条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                filter.Append(" AND b.item_barcode LIKE @item_barcode");
            }
            // 机构类别
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                filter.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Exact match; no wildcard is added for season_id.
                filter.Append(" AND a.season_no = @season_id");
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.year_no LIKE @year_no");
            }

            // The result is placed as raw text inside IN(...) in the area-login clause.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" skips the branch restriction.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area login limits results to the granted four-character branch prefixes. The
                    // c.* tests also drop flows whose branch has no info row.
                    filter.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        filter.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                    }
                    else
                    {
                        // Quotes are doubled because the branch number is written into the SQL as
                        // a literal.
                        string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        // A header branch covers the branches it heads, and also itself when its
                        // trade_type is '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // 上级可以查询下级的数据，连锁总部、配送、加盟非门店上级机构
                            filter.Append(" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            // A non-header branch sees only its own four-character prefix.
                            filter.Append(" and left(b.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }


            DataRightType dataRightType;
            string dataRightStr;
            // 如果不允许价格授权,则不进行价格授权数据控制
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // Always called; its results matter only when price data authorization is enabled.
            bool existsAreaUserDataRight = CheckDataGrant(currentOperId, out dataRightType, out dataRightStr);
            if (usePriceDataAuthorization)
            {
                if (existsAreaUserDataRight)
                {
                    // 品牌控制
                    if (dataRightType == DataRightType.Brand)
                    {
                        // When the setting is "1", whole brand codes are compared; otherwise the
                        // first two or first one characters are compared with the granted list.
                        string brandOneLevel6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel6Bit == "1")   // 6位进制品牌代码
                            filter.AppendFormat(" AND (a.item_brand IN({0})) ", dataRightStr);
                        else
                            filter.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataRightStr);
                    }
                    // 类目控制
                    else if (dataRightType == DataRightType.ClassModle)
                    {
                        // Class rights match the first two or first one characters of item_clsno.
                        filter.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataRightStr);
                    }
                }
                else
                {
                    // Authorization is on but no grant exists, so this always-false clause returns
                    // no rows.
                    filter.Append(" AND 1=2");   //该角色无授权操作
                }
            }


            string where = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";
            // The WHERE text is placed in {0} of the template.
            string strSql = string.Format(sql,
                where
                , ishqBranch ? "s.sup_name" : "'****'"
                );

            return strSql;
        }


        /// <summary>
        /// Returns SqlParameters added under the same key and non-empty tests that GetSqlString
        /// uses, so placeholders and parameters stay paired. time caps end dates that fall on today
        /// or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback when a non-empty beginDate does not convert to a date.
                DateTime param = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    param = beginDate.Value;
                }

                pList.Add(new SqlParameter
                {
                    ParameterName = "@beginDate",
                    Value = param
                });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime param = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and time is supplied, time is the upper
                    // bound instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        param = time.Value;
                    }
                    else
                    {
                        // A past end date is extended to 23:59:59 on that day so that the whole
                        // day is included.
                        param = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                pList.Add(new SqlParameter
                {
                    ParameterName = "@endDate",
                    Value = param
                });
            }
            // 机构编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter
                {
                    ParameterName = "@branch_no",
                    Value = conditions["branch_no"].ToObject<string>().Trim() + "%"
                });
            }
            // 商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter
                {
                    ParameterName = "@item_no",
                    Value = conditions["item_no"].ToObject<string>().Trim() + "%"
                });
            }
            // 商品类目
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter
                {
                    ParameterName = "@item_clsno",
                    Value = conditions["item_clsno"].ToObject<string>().Trim() + "%"
                });
            }
            // 商品品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter
                {
                    ParameterName = "@item_brand",
                    Value = conditions["item_brand"].ToObject<string>().Trim() + "%"
                });
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter
                {
                    ParameterName = "@season_id",
                    Value = conditions["season_id"].ToObject<string>().Trim()
                });
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter
                {
                    ParameterName = "@year_no",
                    Value = conditions["year_no"].ToObject<string>().Trim() + "%"
                });
            }
            // 供应商编码
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supStr = conditions["supcust_no"].ToObject<string>().Trim();
                // Input such as "[S01]Name" is reduced to "S01" and sent without a wildcard. Any
                // other text gets "%" appended and works as a prefix match.
                if (supStr.IndexOf('[') == 0 && supStr.Contains('[') && supStr.Contains(']'))
                {
                    supStr = supStr.Substring(1, supStr.IndexOf(']') - 1);

                    pList.Add(new SqlParameter
                    {
                        ParameterName = "@supcust_no",
                        Value = supStr
                    });
                }
                else
                {
                    pList.Add(new SqlParameter
                    {
                        ParameterName = "@supcust_no",
                        Value = supStr + "%"
                    });
                }
            }
            // 业务类型
            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Sent without a wildcard because the SQL compares trans_no with "=".
                pList.Add(new SqlParameter
                {
                    ParameterName = "@trans_no",
                    Value = conditions["trans_no"].ToObject<string>().Trim()
                });
            }
            //商品条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter
                {
                    ParameterName = "@item_barcode",
                    Value = conditions["item_barcode"].ToObject<string>().Trim() + "%"
                });
            }
            // 机构类型（机构类别）
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                pList.Add(new SqlParameter
                {
                    ParameterName = "@branch_clsno",
                    Value = conditions["branch_clsno"].ToObject<string>().Trim() + "%"
                });
            }
            // The order of the list does not matter, because every parameter is matched by name.
            return pList;
        }

    }
}
