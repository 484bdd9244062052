/*
 * Builds the SQL text and parameter list for a stock in/out report with one row per branch and
 * item, computed from the t_im_flow movement table. GetSqlString fills a query template with a
 * WHERE clause and with column and join fragments that depend on the operator's rights. GetParams
 * creates one named parameter for each placeholder that the WHERE clause uses. The two methods
 * test the same condition keys in the same way, so every placeholder in the SQL has a matching
 * parameter; a change to a condition test in one method must be made in the other as well.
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
    ///-------------------------------------------------------
    /// 功能摘要：商品进销存报表服务类-明细
    /// 创建日期：2017/2/15
    /// -------------------------------------------------------
    /// </summary>
    public partial class RptStockInOutSummaryAppService : BaseReportAppService<RptStockInOutSummaryDTO>
    {

        /// <summary>
        /// Returns a finished SQL string. The supplier-name column, the stock-quantity column and
        /// the stock join depend on the current branch and the operator's stock right. The WHERE
        /// clause is built from the request conditions, the operator's branch scope and the brand
        /// or class data rights. User values are referenced only as @-placeholders, and GetParams
        /// supplies their values.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown when the current branch is "0000" or when GetIsSupVisible
            // returns "1" for it; in any other case the sup_name column is masked.
            bool ishqBranch = false;
            BranchService branchSrv = new BranchService();
            if (currentBranchNo == "0000" || branchSrv.GetIsSupVisible(currentBranchNo) == "1")
            {
                ishqBranch = true;
            }

            // Decides whether real stock quantities are selected. Without this right the column is
            // a constant zero and the stock table is not joined.
            OperGrantService operSrv = new OperGrantService();
            bool isShowStockQty = operSrv.HasStockRight(currentOperId);

            // Template for string.Format: {0} is the WHERE clause, {1} the sup_name expression,
            // {2} the stock_qty expression and {3} the optional stock join. Because of
            // string.Format, any literal brace added to this SQL must be doubled. Rows with db_no
            // '+' add to the in figures and rows with '-' add to the out figures. The average
            // price is amount divided by quantity, and 0 when the quantity is 0. For example,
            // in-rows of 10 at 2 and 5 at 4 give amount 40, quantity 15 and average 2.67. ABS
            // makes every figure non-negative. MAX picks one value per branch/item group, which
            // lets item and lookup columns appear outside the GROUP BY. produce_date and
            // valid_date are the server's current time, not stored values.
            string sql3 =
@"
            SELECT  b.branch_no ,
                    b.item_no,

                    max(c.branch_name) as branch_name ,                    
                    max(a.item_subno) as item_subno,
                    item_picture=max(a.item_picture),
                    max(a.item_name) as item_name,       
                    ABS(sum(case when b.db_no = '+' then b.real_qty else 0 end)) AS in_qty,
					ABS(round((case when sum(case when b.db_no = '+' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '+' then b.real_qty else 0 end) end),2)) AS in_avg_price,
                    ABS(round(sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end),2)) AS in_amt,						                    
					ABS(sum(case when b.db_no = '-' then b.real_qty else 0 end)) AS out_qty,
					ABS(round(sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end),2)) AS out_amt,
					ABS(round((case when sum(case when b.db_no = '-' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '-' then b.real_qty else 0 end) end),2)) AS out_avg_price,   					
                    max(a.item_size) as item_size ,        
                    max(a.unit_no) as unit_no ,
                    max(a.main_supcust) AS supcust_no ,
                    sup_name={1} ,
                    max(a.item_clsno) as item_clsno ,
                    max(cls.item_clsname) AS item_clsname ,
                    max(a.item_brand) as item_brand ,
                    max(br.item_brandname) AS item_brandname ,       
                    getdate() AS produce_date,
                    getdate() AS valid_date,
                    MAX(a.pro_code1) as pro_code1,
                    MAX(a.pro_code2) as pro_code2,
                    MAX(a.pro_code3) as pro_code3,
                    MAX(a.pro_code4) as pro_code4,
                    MAX(a.pro_code5) as pro_code5,
                    MAX(a.pro_code6) as pro_code6, 
                    stock_qty={2} ,
                    max(a.year_no) as year_no,
                    max(code.season_name) as season_name
            FROM    t_im_flow b with(nolock)
                    INNER JOIN t_bd_item_info a  ON b.item_no=a.item_no
                    left JOIN t_bd_branch_info c ON b.branch_no=c.branch_no
                    LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=a.item_clsno
                    LEFT JOIN t_bd_item_brand br ON br.item_brand=a.item_brand
                    LEFT JOIN t_bd_supcust_info s ON s.supcust_no=a.main_supcust AND s.supcust_flag='S'
                    LEFT JOIN t_bd_season_code code ON a.season_no=code.season_id
                    {3} 
                    LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=a.pro_code1
                    LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=a.pro_code2
                    LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=a.pro_code3
                    LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=a.pro_code4
                    LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=a.pro_code5
                    LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=a.pro_code6
                    {0}
                    group by b.branch_no,b.item_no";

            // Collects clauses that each begin with " AND ", so they can follow "WHERE 1=1". The
            // item_stock clause is always added first.
            StringBuilder filter = new StringBuilder();

            // 非库存（服务）商品不能显示
            filter.Append(" AND a.item_stock = '1'");
            // 开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The boundary value, including its default when the input cannot be parsed, is
                // set by GetParams.
                filter.Append(" AND b.oper_date >= @beginDate ");
            }
            // 结束日期                      
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // GetParams moves a past end date to the last second of that day, so oper_date
                // values later on that date are still included.
                filter.Append(" AND b.oper_date <= @endDate ");
            }
            // 机构编码
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends "%" to this value, so the LIKE matches branch numbers that
                // start with the entered text. item_no, item_clsno, item_brand, item_barcode,
                // branch_clsno and year_no are handled the same way.
                filter.Append(" AND b.branch_no LIKE @branch_no");
            }
            // 商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // One item_no parameter is matched against both the item number and sheet_item.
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
                // Rows with either of the two listed memo texts are treated as trans_no 'LP'.
                // Other rows compare their own trans_no exactly with the parameter, which gets no
                // wildcard.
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
                // Exact equality: GetParams does not append a wildcard to season_id.
                filter.Append(" AND a.season_no = @season_id");
            }
            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                filter.Append(" AND a.year_no LIKE @year_no");
            }

            // The branch list returned here is inserted as raw text into an IN(...) list, so it
            // must already be formatted as SQL values.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch restriction. Every other operator is limited by one
            // of the branches below.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // In an area login, the first four characters of the flow's branch number must
                    // be in the granted list. Because these tests on c sit in the WHERE clause,
                    // flows whose branch has no t_bd_branch_info row are excluded, even though c
                    // is a LEFT JOIN.
                    filter.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        // For branch "0000", only the branch_header and trade_type tests apply and
                        // no list of branch numbers is used.
                        filter.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                    }
                    else
                    {
                        // Single quotes are doubled because this value is written into the SQL as
                        // a string literal, not passed as a parameter.
                        string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
                        // A header branch sees flows whose first four branch characters match any
                        // branch it heads. It also sees its own branch when that branch has
                        // trade_type '1'.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // 上级可以查询下级的数据，连锁总部、配送、加盟非门店上级机构
                            filter.Append(" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            // Any other branch sees only flows whose branch number starts with its
                            // own four characters.
                            filter.Append(" and left(b.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }


            DataRightType dataRightType;
            string dataRightStr;
            // 如果不允许价格授权,则不进行价格授权数据控制
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            // CheckDataGrant runs whatever the feature flag says. Its outputs are used only when
            // price data authorization is on.
            bool existsAreaUserDataRight = CheckDataGrant(currentOperId, out dataRightType, out dataRightStr);
            if (usePriceDataAuthorization)
            {
                if (existsAreaUserDataRight)
                {
                    // 品牌控制
                    if (dataRightType == DataRightType.Brand)
                    {
                        // When the system setting is "1", brand codes are compared whole;
                        // otherwise a brand passes if its first two or first one characters are in
                        // the granted list. dataRightStr is inserted inside IN(...) as ready-made
                        // SQL list text.
                        string brandOneLevel6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel6Bit == "1")   // 6位进制品牌代码
                            filter.AppendFormat(" AND (a.item_brand IN({0})) ", dataRightStr);
                        else
                            filter.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", dataRightStr);
                    }
                    // 类目控制
                    else if (dataRightType == DataRightType.ClassModle)
                    {
                        // Class rights compare the first two or the first one characters of
                        // item_clsno with the granted list.
                        filter.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", dataRightStr);
                    }
                }
                else
                {
                    // With authorization on but no grant, this always-false clause makes the query
                    // return no rows.
                    filter.Append(" AND 1=2");   //该角色无授权操作
                }
            }

            // "WHERE 1=1" lets the collected clauses be appended without checking which one comes
            // first.
            string where = filter.Length > 0 ? string.Format(" WHERE 1=1 {0}", filter.ToString()) : "";
            // {2} refers to the alias st, so it switches together with the {3} join. Selecting the
            // stock column without the join would make the SQL invalid.
            string strSql = string.Format(sql3, 
                where
                , ishqBranch ? "max(s.sup_name)" : "'****'"
                , isShowStockQty ? "max(isnull(st.stock_qty,0.0000))" : "0.0000"
                , isShowStockQty ? "LEFT JOIN t_im_branch_stock st ON b.item_no=st.item_no AND b.branch_no=st.branch_no" : ""
                );

            return strSql;
        }

        /// <summary>
        /// Builds SqlParameters named to match the placeholders from GetSqlString. A parameter is
        /// added only when its key is present and its trimmed text is non-empty, which is the same
        /// test that adds the placeholder. The time argument is used only to cap end dates of today
        /// or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> pList = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used when a non-empty beginDate does not convert to a date.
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
                // Used when a non-empty endDate does not convert to a date, which leaves the range
                // open at the top.
                DateTime param = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, when time is supplied, is replaced by time,
                    // so the report stops at that moment instead of at the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        param = time.Value;
                    }
                    else
                    {
                        // A past date at midnight becomes 23:59:59 on the same day, which makes
                        // the <= comparison cover the whole day.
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
                // season_id is sent as typed, to match the exact "=" test.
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
                // Input that begins with "[" and contains "]" selects an exact supplier code. For
                // example, "[S01]Name" becomes "S01" with no wildcard, while "S01" becomes "S01%"
                // and works as a prefix match.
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
                // trans_no is sent without a wildcard because the SQL compares it with "=".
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
            // Each parameter name appears at most once, because each key is checked only once.
            return pList;
        }

    }
}
