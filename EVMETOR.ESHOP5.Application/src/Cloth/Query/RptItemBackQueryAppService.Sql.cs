/*
 * Builds the SQL text for a branch item report that lists items whose branch price row has
 * sale_flag 2, joined with barcode, class, branch, supplier and code-table names. GetSqlString
 * gathers every extra filter into one StringBuilder in a fixed order: the area branch list, the
 * request conditions, then the data-right restrictions. It then places that text into the {0} slot
 * of the SELECT template with string.Format. The filter clauses name @ parameters, but this code
 * sets no parameter values. GetSumSqlString overrides the base report's sum expression.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public partial class RptItemBackQueryAppService : BaseReportAppService<RptItemBackQueryDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            string areaBranchFilter = string.Empty;
            #region 处理分区内门店登陆查询的情况
            if (isAreaLogin)
            {
                // currentAreaNo must not be null when isAreaLogin is true, because Trim is called
                // on it. A blank area number adds no area filter.
                if (currentAreaNo.Trim().Length > 0)
                {
                    //返利分区只允许查看自己所在分区的信息
                    IOperGrantService operGrantService = new OperGrantService();
                    // Asks the grant service for the branches granted under currentAreaNo, passing
                    // an empty first argument and the fixed code 0000. The returned list becomes
                    // the IN list below.
                    List<string> areaBranchNoList = operGrantService.GetGrantBranch(string.Empty, "0000", isAreaLogin, currentAreaNo).GrantBranchNoList();

                    // An empty list leaves areaBranchFilter empty, so no branch restriction is
                    // added for the area login.
                    if (areaBranchNoList.Count > 0)
                    {
                        string UniqueBranchNo = areaBranchNoList.FirstOrDefault();
                        // Each branch number is wrapped in single quotes and any embedded quotes
                        // are doubled, so 01 and 0'2 become '01','0''2'.
                        areaBranchFilter = " AND t_pc_branch_price.branch_no IN (" + string.Join(",", areaBranchNoList.Select(b => "'" + b.Replace("'", "''") + "'")) + ") ";
                    }
                }
            }
            #endregion

            // Every fragment appended here starts with AND, because the template already has a
            // WHERE clause that ends just before {0}.
            StringBuilder whereBuilder = new StringBuilder();
            whereBuilder.Append(areaBranchFilter);
            StringBuilder sql = new StringBuilder();

            // The template's line breaks matter: each -- comment runs to the end of its line, so
            // {0} must stay on a line of its own. A LEFT JOIN row with no branch price has a NULL
            // sale_flag, so the WHERE test drops it. The template contains no other braces, which
            // the final string.Format would read as placeholders.
            sql.Append(@"SELECT t_pc_branch_price.branch_no,t_bd_branch_info.branch_name, t_bd_item_info.item_no ,
(case t_pc_branch_price.sale_flag  when '1' then '正常' when '0' then '停购' when '2' then '淘汰' end )as state ,
                                t_bd_item_info.item_subno ,
                                t_bd_item_info.item_name ,
                                t_bd_item_info.item_subname ,
                                t_bd_item_info.item_clsno ,t_bd_item_cls.item_clsname,
                                t_bd_item_info.item_brand AS A ,
                                (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  t_bd_item_info.item_brand) as item_brandname ,
                                t_bd_item_info.item_brand,
                                t_bd_item_info.unit_no,
                                t_bd_item_info.item_size,
                                t_bd_item_info.product_area ,
                                t_bd_item_info.price ,
                                t_bd_item_info.base_price ,
                                t_bd_item_info.sale_price ,t_bd_item_info.item_picture,
                                t_bd_item_info.combine_sta,
                                (case t_bd_item_info.status when '2' then '淘汰' end )as status,
                                t_bd_item_info.display_flag,
                                t_bd_item_info.main_supcust as main_supcust_no,
                                (select sup_name from T_BD_SUPCUST_INFO where T_BD_SUPCUST_INFO.supcust_no = t_bd_item_info.main_supcust and supcust_flag='S') as main_supcust,
                                t_bd_item_info.item_sup_flag AS C,
                                (select code_name from t_bd_base_code where type_no = 'SW' and t_bd_base_code.code_id =  t_bd_item_info.item_sup_flag) as item_sup_flag,
                                t_bd_item_info.sup_rate ,
                                t_bd_item_info.vip_price ,
                                t_bd_item_info.sale_min_price ,
                                t_bd_item_info.year_no , -- 年份
                                t_bd_item_info.season_no, -- 季节
                                (select season_name from t_bd_season_code where t_bd_season_code.season_id =  t_bd_item_info.season_no) AS season_name,
                                t_bd_item_info.fabric_no,-- 面料
                                (select fabric_name from t_bd_fabric_code where t_bd_fabric_code.fabric_id =  t_bd_item_info.fabric_no) as metrial_no,
                                t_bd_item_info.scheme_price , --配送价
                                t_bd_item_barcode.item_barcode,
                                t_bd_item_barcode.color_id,
                                color_name =  (SELECT color_name FROM t_bd_color_code WHERE color_id =  t_bd_item_barcode.color_id),
                                t_bd_item_barcode.size_id ,
	                            size_name =  (SELECT size_name FROM t_bd_size_code WHERE size_id =  t_bd_item_barcode.size_id),
		                        t_bd_item_info.build_date,
                                inside_metrial = '', -- t_bd_item_info.inside_metrial,  -- 里料
                                t_bd_item_info.exec_standard,  -- 执行标准
                                t_bd_item_info.model, -- 号型
                                t_bd_item_info.safe_standard, -- 安全标准 
                                t_bd_item_info.modify_date,
                                t_bd_item_info.modify_oper_id,
                                t_bd_item_info.new_oper_id,
                                (case t_bd_item_info.change_price when '1' then '是' else '否' end)as change_price,
                                (case t_bd_item_info.en_dis when '1' then '是' else '否' end ) as en_dis,
		                        t_bd_supcust_info.sup_name as sup_name
                                FROM t_bd_item_info  left join t_bd_item_barcode on ( t_bd_item_info.item_no = t_bd_item_barcode.item_no )
		                        left join t_pc_branch_price on (t_bd_item_info.item_no = t_pc_branch_price.item_no)
		                        left join t_bd_branch_info on (t_pc_branch_price.branch_no = t_bd_branch_info.branch_no) 
		                        left join t_bd_item_cls on (t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno) 
		                        left outer join t_bd_supcust_info on (t_bd_item_info.main_supcust = t_bd_supcust_info.supcust_no)
                        where	t_pc_branch_price.sale_flag = 2	 --(t_bd_item_info.status ='2') 
                        {0}
                            ");

            // A condition is added only when its key exists and its trimmed value is non-empty.
            // The value reaches SQL only through the named parameter, so any LIKE wildcard has to
            // be in the bound value.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_bd_item_info.item_no like @item_no ");
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_bd_item_info.item_subno like @item_subno ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_bd_item_info.item_clsno like @item_clsno");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_bd_item_info.main_supcust like @supcust_no");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_bd_item_barcode.item_barcode like @item_barcode");
            }

            // Branch number is matched with = here, while the other conditions use LIKE.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereBuilder.Append(" AND t_pc_branch_price.branch_no = @branch_no");
            }

            #region 部分权限判定
            DataRightType dataRight; string rightsValues;
            bool startPDG = UsePriceDataAuthorization();

            // CheckDataGrant runs even when price data authorization is off, but its outputs are
            // used only when startPDG is true.
            bool hasRight = CheckDataGrant(currentOperId, out dataRight, out rightsValues);
            if (startPDG)
            {
                if (hasRight)
                {
                    // rightsValues is pasted unchanged into IN(...), so it must already be a
                    // comma-separated list of quoted SQL literals.
                    if (dataRight == DataRightType.Brand)
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With this setting at 1, brands must match a right exactly. Otherwise a
                        // right admits any brand whose first one or two characters equal it, so
                        // right 'A1' admits brand A105 through left(...,2).
                        if (brand_one_level_6bit == "1")
                        {
                            whereBuilder.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", rightsValues);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", rightsValues);
                        }
                    }
                    else if (dataRight == DataRightType.Cls)
                    {
                        // Class rights use the same prefix matching: a right '03' admits class
                        // 0301, and a right '0' admits it through left(...,1).
                        whereBuilder.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", rightsValues);
                    }
                }
                else
                {
                    // An operator with no grant under price authorization gets a condition that is
                    // never true, so the query returns no rows.
                    whereBuilder.Append(" AND 1=2");
                }
            }
            #endregion

            // Formatting the StringBuilder substitutes its whole text for {0}. The area filter
            // comes first because it was appended before the conditions.
            string strSqlDo = string.Format(sql.ToString(), whereBuilder);
            return strSqlDo;
        }

        /// <summary>
        /// Supplies an empty aggregate expression, while the stock-out report returns a sum of
        /// stock_qty.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

    }
}
