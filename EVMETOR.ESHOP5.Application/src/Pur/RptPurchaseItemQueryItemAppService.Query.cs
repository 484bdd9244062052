/*
 * Builds the SQL text and matching parameters for a purchase report grouped by item, covering
 * approved purchase-in (PI) and return-out (RO) sheets. GetSqlString fills a fixed SELECT template
 * with a WHERE clause and a supplier-name column. The WHERE clause is built from the filled-in
 * conditions plus branch and data-right restrictions. GetParams builds the SqlParameters that the
 * placeholders in that WHERE clause use. The two methods share no state. They stay in step only by
 * testing the same condition keys in the same way, so a filter added to one must be added to the
 * other.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptPurchaseItemQueryItemAppService : BasePurchaseReportAppService<RptPurchaseItemQueryItemDTO>
    {
        /// <summary>
        /// Returns the full query text. The supplier-visibility flag chooses the supplier column.
        /// Each condition adds one AND fragment, and permission rules can narrow the result or
        /// force it empty with "1=2". Only values that come from GetGrantBranch and CheckDataGrant
        /// are written into the text directly; every user-entered filter goes through a named
        /// parameter.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown only for branch "0000" or when GetIsSupVisible returns "1"
            // for the branch. In every other case the template's {1} becomes the literal '****'.
            bool isSupVisible = false;
            BranchService bmService = new BranchService();
            if (currentBranchNo == "0000" || bmService.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }

            // The template is passed to string.Format, with {0} as the WHERE clause and {1} as the
            // supplier column, so any literal brace added to this SQL must be doubled. RO rows are
            // made negative, so PI qty 10 and RO qty 2 at price 5 give pi_qty 10, return_qty -2,
            // pi_amt 50, return_amt -10 and sub_amt 40. With price 11.3, qty 1 and tax 0.13,
            // sub_amt_tax is 1.3 and sub_amt_notax is 10. sale_amt is sub_amt plus plus_amt, which
            // works out to net qty times the sheet's sale_price.
            string template = @"
SELECT  t_bd_item_info.item_no ,
        t_bd_item_info.item_name ,
        t_bd_item_info.item_subno ,item_picture=max(t_bd_item_info.item_picture),       
        t_bd_item_info.item_size ,
        t_bd_item_info.unit_no ,  --规格、单位    
        t_bd_item_info.sale_price ,
        t_bd_item_cls.item_clsname AS item_clsname,
        t_bd_item_brand.item_brandname AS item_brandname,  
        {1} AS main_supcust,
        --t_bd_supcust_info.sup_name AS main_supcust,
        --main_supcust = (select sup_name from t_bd_supcust_info where supcust_flag='S' and t_bd_supcust_info.supcust_no = t_pm_sheet_master.supcust_no), --供应商名称
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'PI' THEN t_pm_sheet_detail.real_qty
              ELSE 0
            END) AS pi_qty ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'RO' THEN t_pm_sheet_detail.real_qty
              ELSE 0
            END) * -1 AS return_qty ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'PI' THEN t_pm_sheet_detail.real_qty * valid_price
              ELSE 0
            END) AS pi_amt ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'RO' THEN t_pm_sheet_detail.real_qty * valid_price
              ELSE 0
            END) * -1 AS return_amt ,
        SUM(CASE t_pm_sheet_master.trans_no
              WHEN 'PI' THEN t_pm_sheet_detail.send_qty
              ELSE -t_pm_sheet_detail.send_qty
            END) AS give_qty ,
        SUM(CASE WHEN t_pm_sheet_master.trans_no = 'PI'
                 THEN t_pm_sheet_detail.valid_price
                      * t_pm_sheet_detail.real_qty * t_pm_sheet_detail.tax
                      / ( 1 + t_pm_sheet_detail.tax )
                 WHEN t_pm_sheet_master.trans_no = 'RO'
                 THEN t_pm_sheet_detail.valid_price
                      * t_pm_sheet_detail.real_qty * t_pm_sheet_detail.tax
                      / ( 1 + t_pm_sheet_detail.tax ) * -1
                 ELSE 0
            END) AS sub_amt_tax ,
        SUM(CASE WHEN t_pm_sheet_master.trans_no = 'PI'
                 THEN t_pm_sheet_detail.valid_price
                      * t_pm_sheet_detail.real_qty 
                      / ( 1 + t_pm_sheet_detail.tax )
                 WHEN t_pm_sheet_master.trans_no = 'RO'
                 THEN t_pm_sheet_detail.valid_price
                      * t_pm_sheet_detail.real_qty
                      / ( 1 + t_pm_sheet_detail.tax ) * -1
                 ELSE 0
            END) AS sub_amt_notax ,
        SUM(CASE WHEN t_pm_sheet_master.trans_no = 'PI'
                 THEN t_pm_sheet_detail.real_qty
                      * ( t_pm_sheet_detail.sale_price
                          - t_pm_sheet_detail.valid_price )
                 WHEN t_pm_sheet_master.trans_no = 'RO'
                 THEN t_pm_sheet_detail.real_qty
                      * ( t_pm_sheet_detail.sale_price
                          - t_pm_sheet_detail.valid_price ) * -1
                 ELSE 0
            END) AS plus_amt ,        
        ( SUM(CASE t_pm_sheet_master.trans_no
                WHEN 'PI' THEN t_pm_sheet_detail.real_qty
                ELSE 0
              END) + SUM(CASE t_pm_sheet_master.trans_no
                           WHEN 'RO' THEN t_pm_sheet_detail.real_qty
                           ELSE 0
                         END) * -1
          + SUM(CASE t_pm_sheet_master.trans_no
                  WHEN 'PI' THEN t_pm_sheet_detail.send_qty
                  ELSE 0
                END) + SUM(CASE t_pm_sheet_master.trans_no
                             WHEN 'RO' THEN t_pm_sheet_detail.send_qty
                             ELSE 0
                           END) * -1 ) AS sub_qty ,
        SUM(( CASE t_pm_sheet_master.trans_no
                WHEN 'PI' THEN t_pm_sheet_detail.real_qty
                ELSE -t_pm_sheet_detail.real_qty
              END ) * valid_price) AS sub_amt ,
        SUM(( CASE t_pm_sheet_master.trans_no
                WHEN 'PI' THEN t_pm_sheet_detail.real_qty
                ELSE -t_pm_sheet_detail.real_qty
              END ) * valid_price)
        + SUM(CASE WHEN t_pm_sheet_master.trans_no = 'PI'
                   THEN t_pm_sheet_detail.real_qty
                        * ( t_pm_sheet_detail.sale_price
                            - t_pm_sheet_detail.valid_price )
                   WHEN t_pm_sheet_master.trans_no = 'RO'
                   THEN t_pm_sheet_detail.real_qty
                        * ( t_pm_sheet_detail.sale_price
                            - t_pm_sheet_detail.valid_price ) * -1
                   ELSE 0
              END) AS sale_amt ,
        MAX(t_pm_sheet_master.work_date) as last_purchase_time,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=t_bd_item_info.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=t_bd_item_info.pro_code2) as pro_code2,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=t_bd_item_info.pro_code3) as pro_code3,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=t_bd_item_info.pro_code4) as pro_code4,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=t_bd_item_info.pro_code5) as pro_code5,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=t_bd_item_info.pro_code6) as pro_code6,
        t_bd_item_info.season_no, t_bd_item_info.price_property, t_bd_item_info.age_id,
        (select season_name from t_bd_season_code where season_id = t_bd_item_info.season_no) as season_name,
        (select price_feature_name from t_bd_price_feature_code where price_feature_id = t_bd_item_info.price_property) as price_feature_name,
        (select age_name from t_bd_age_group where age_id = t_bd_item_info.age_id) as age_name
FROM    t_bd_item_info
        INNER JOIN t_pm_sheet_detail ON t_bd_item_info.item_no = t_pm_sheet_detail.item_no
        INNER JOIN t_pm_sheet_master ON t_pm_sheet_detail.sheet_no = t_pm_sheet_master.sheet_no
        LEFT JOIN t_bd_item_brand ON t_bd_item_brand.item_brand = t_bd_item_info.item_brand
        LEFT JOIN t_bd_item_cls ON t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno
        LEFT JOIN t_bd_supcust_info ON t_bd_supcust_info.supcust_no = t_pm_sheet_master.supcust_no --t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust 
        AND t_bd_supcust_info.supcust_flag='S'
        {0} 
        GROUP BY t_bd_item_info.item_no,t_bd_item_info.item_name, t_bd_item_info.item_subno, t_bd_item_cls.item_clsname,t_bd_item_brand.item_brandname,
        t_bd_supcust_info.sup_name,t_bd_item_info.sale_price,t_bd_item_info.pro_code1,t_bd_item_info.pro_code2,t_bd_item_info.pro_code3,t_bd_item_info.pro_code4,
        t_bd_item_info.pro_code5,t_bd_item_info.pro_code6,t_bd_item_info.item_size,t_bd_item_info.unit_no,t_bd_item_info.season_no,t_bd_item_info.price_property,t_bd_item_info.age_id";
            // The sheet-type and approval filters go in first, so the builder is never empty and
            // the check before formatting always yields a WHERE clause. The base filter also means
            // the ELSE branches in the template's CASE expressions can only meet RO rows.
            StringBuilder whereSql = new StringBuilder();
            whereSql.Append(@" AND ( t_pm_sheet_master.trans_no = 'PI' OR t_pm_sheet_master.trans_no = 'RO')
                              AND ( t_pm_sheet_master.approve_flag = '1' )");

            // A filter is added only when its key exists and its trimmed value is non-empty.
            // GetParams uses the same test, so each placeholder written here gets exactly one
            // parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_pm_sheet_master.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_pm_sheet_master.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The LIKE filters depend on GetParams adding a trailing "%", which turns each of
                // them into a prefix match on the entered code.
                whereSql.Append(" AND t_pm_sheet_master.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // The supplier filter is an exact match. GetParams may reduce a value like
                // "[S01]Name" to "S01" before binding it.
                whereSql.Append(" AND t_pm_sheet_master.supcust_no = @supcust_no");
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_pm_sheet_master.order_man LIKE @order_man");
            }

            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // This narrows the PI/RO base filter to a single transaction type. Any value other
                // than PI or RO returns no rows, because the base filter still applies.
                whereSql.Append(" AND t_pm_sheet_master.trans_no=@sheet_type");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // This compares the first four characters of the sheet's branch with every branch
                // whose class code starts with the entered area prefix.
                whereSql.Append(" AND LEFT(t_pm_sheet_master.branch_no,4) IN(SELECT branch_no FROM t_bd_branch_info WHERE branch_clsno LIKE @branch_area )");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.season_no = @season_id");
            }

            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                // The condition key is "pricefea_id", but the placeholder is @price_property.
                // GetParams reads the same key and binds that same parameter name.
                whereSql.Append(" AND t_bd_item_info.price_property = @price_property");
            }

            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND t_bd_item_info.age_id = @age_id");
            }


            //加入权限控制
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" skips the branch restriction. Every other operator is limited to the
            // branch codes returned by GetGrantBranch. That string is placed inside IN(...)
            // exactly as returned, so it must already be a valid SQL value list.
            if (currentOperId != "1001")
            {
                if (!string.IsNullOrEmpty(grantBranch))
                {
                    whereSql.Append(" AND left(t_pm_sheet_master.branch_no,4) IN("+grantBranch+")");
                }
                else
                {
                    // An operator with no granted branches gets a condition that is always false,
                    // which gives an empty report instead of an unrestricted one.
                    whereSql.Append(" AND 1=2");
                }
                
            }
          

            //加入权限条件
            DataRightType dataRightType = default(DataRightType);
            string dataRight = null;
            // Both checks run every time, but their results are used only when
            // UsePriceDataAuthorization is on. When it is off, no brand or category restriction is
            // added.
            bool b = UsePriceDataAuthorization();
            bool r = CheckDataGrant(currentOperId, out dataRightType, out dataRight);
            if (b)
            {
                if (r)
                {
                    // dataRight is written into both {0} slots as-is, so it must be a
                    // comma-separated list of quoted codes. Right types other than Brand and
                    // Category add no condition.
                    if (dataRightType == DataRightType.Brand)//品牌授权
                    {
                        var oneLevelBitSet = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When the system value "brand_one_level_6bit" is "1", brands must match
                        // the granted list exactly. Otherwise a brand passes if its first two or
                        // first one character is in the list, so a grant of "A1" matches the brand
                        // "A105".
                        if (oneLevelBitSet == "1")
                        {
                            whereSql.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataRight);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", dataRight);
                        }
                    }
                    else if (dataRightType == DataRightType.Category)//类别授权
                    {
                        // Categories always use one- and two-character prefixes, so a granted "03"
                        // admits every class code starting with "03".
                        whereSql.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", dataRight);
                    }
                }
                else
                {
                    // Data authorization is on, but this operator has no grant, so the report is
                    // forced empty.
                    whereSql.Append(" AND 1=2");
                }
            }

            // Because whereSql always holds the base filters, the empty-string branch is not
            // reached. "1=1" lets every fragment start with AND.
            string whereStr = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            // {0} falls after the joins and before GROUP BY, so the filters act on detail rows
            // before aggregation.
            string sqlString = string.Format(template, whereStr, isSupVisible == true ? "t_bd_supcust_info.sup_name" : "'****'");
            return sqlString;
        }

        /// <summary>
        /// Builds one parameter for each placeholder GetSqlString adds, using identical
        /// key-and-non-empty tests. time is used only to cap an end date of today or later. No
        /// parameter is created for a condition that is absent or blank.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, System.Nullable<System.DateTime> time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            // If the text does not convert to a date, ToObject<DateTime?> yields null. In that
            // case the fixed lower bound is used, so the filter still has a value.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                System.DateTime? beginDate = conditions["beginDate"].ToObject<System.DateTime?>();
                var minDateTime = new System.DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    minDateTime = beginDate.Value;
                }

                param.Add(new SqlParameter("@beginDate", minDateTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A null conversion leaves the far-future default in place, which keeps the <=
                // comparison satisfied for any sheet.
                System.DateTime? endDate = conditions["endDate"].ToObject<System.DateTime?>();
                var maxDateTime = new System.DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later, with time supplied, is capped at time. An
                    // earlier end date is stretched to 23:59:59 on that day so the whole day is
                    // included. If time is null, today's end date is also stretched to 23:59:59.
                    if (System.DateTime.Compare(endDate.Value, System.DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        maxDateTime = time.Value;
                    }
                    else
                    {
                        maxDateTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                param.Add(new SqlParameter("@endDate", maxDateTime));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut to the text between the
                // first '[' and the first ']'. For example, "[S01]Name" binds "S01", and "[]x"
                // binds an empty string. Any other value is bound trimmed but otherwise unchanged.
                if ((supcust_no.IndexOf('[') == 0) && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    param.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    param.Add(new SqlParameter("@supcust_no", supcust_no));
                }

                
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes the LIKE in GetSqlString a prefix match, so "12" matches
                // item codes "12", "120" and "12A".
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch and area prefixes follow the same pattern. The area value is matched
                // against branch class codes inside the subquery, not against branch numbers.
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // The sheet type, season, price feature and age values are bound without "%",
                // because their placeholders use equality rather than LIKE.
                param.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                // This is read from "pricefea_id" but bound as @price_property, to match the
                // placeholder GetSqlString writes for that key.
                param.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            // The list may be empty when no conditions are filled. The query then needs none,
            // because the fixed and permission filters use only literals.
            return param;
        }

    }

}
