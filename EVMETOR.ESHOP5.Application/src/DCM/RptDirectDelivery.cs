/*
 * Builds the SQL text for two direct-delivery transfer reports over approved transfer sheets, one
 * summarised by outgoing branch, incoming branch and item class, the other by item. Both methods
 * take a dictionary of query conditions plus the operator's context and return a SELECT whose {0}
 * placeholder becomes a WHERE clause made of fixed join rules, optional filters, branch scope and
 * item data-rights filters. Optional filters only name @-parameters, so whatever runs the text
 * must bind values under those names. The branch-scope and data-rights steps read system settings
 * and the shared base-class helpers before the string is formatted.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直送调货商品类别统计报表 - 业务逻辑层
    /// </summary>
    public partial class RptDirectDeliveryQueryClassAppService : BaseReportAppService<RptDirectDeliveryQueryClassDTO>
    {

        /// <summary>
        /// 参数业务
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();  

        /// <summary>
        /// Assembles the report by outgoing branch, incoming branch and item class. Optional
        /// filters, branch scope and item data rights are appended as AND clauses, and the combined
        /// WHERE text is then placed into the template's {0}.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) 
        {
            // The "dcm_in_out" setting defaults to "0". Only the value "1" switches a plain store
            // to the send-or-receive branch filter further down.
            string dcm_in_out = sysSetSrv.GetSystemValByVarId("dcm_in_out", "0");
            // Both branch codes are cut to their first four characters before grouping, so
            // "000101" and "000102" add up under "0001". The tax column nets incoming against
            // outgoing tax. For real_qty 2, valid_price 113 and tax 0.13, the gross is 226 and the
            // tax is 226*0.13/1.13 = 26, which counts as +26 on a DI row and -26 on a DO row. The
            // template must contain no braces other than {0}, or string.Format below will throw.
            var tmpSql = @" 
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        i.item_clsno AS item_clsno ,
        --c.item_clsname AS item_clsname ,
        item_clsname =( SELECT t_bd_item_cls.item_clsname FROM t_bd_item_cls WHERE item_clsno = i.item_clsno) ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty , --调出数量  
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt ,
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt ,
        SUM(CASE m.trans_no 
              WHEN 'DI' THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO' THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt , --税额
        SUM(CASE m.trans_no
              WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt ---调入不含税金额
FROM    t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_item_cls c ,
		t_bd_branch_info e,
		t_bd_item_info i 
{0}
GROUP BY LEFT(m.branch_no,4),LEFT(m.d_branch_no,4),i.item_clsno ";


            // Every clause starts with " AND", because the text is later prefixed with "WHERE
            // 1=1".
            StringBuilder conditionItemStr = new StringBuilder();

            conditionItemStr.Append(" AND m.sheet_no = d.sheet_no");
            conditionItemStr.Append(" AND m.approve_flag = '1'");
            // Joins branch e to the sending branch on DO sheets and to the receiving branch on DI
            // sheets. The later e.branch_clsno and e.branch_header filters therefore test a
            // different side depending on the sheet type.
            conditionItemStr.Append(" AND ((m.trans_no = 'DO' AND ( LEFT(m.branch_no, 4)  = e.branch_no )) OR (m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = e.branch_no) ) ");
            conditionItemStr.Append(" AND d.item_no = i.item_no");
            // This is an inner join to t_bd_item_cls, so items whose class number has no row there
            // drop out of the report, even though the class name itself comes from a subquery.
            conditionItemStr.Append(" AND c.item_clsno = i.item_clsno");


            // A key is used only when it is present and its trimmed string is non-empty. A blank
            // or absent key adds no clause, and so no parameter is needed for it.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                conditionItemStr.Append(" AND m.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND m.work_date <= @endDate ");

            }

            // With LIKE, the caller's value decides matching: no wildcards means an exact match,
            // and wildcards added by the caller widen it.
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append("  AND m.sheet_no LIKE @sheet_no");

            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND m.branch_no LIKE @branch_no");

            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND m.d_branch_no LIKE @d_branch_no");

            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND e.branch_clsno LIKE @branch_clsno");

            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND i.item_no LIKE @item_no");

            }

            // Only the first two characters on each side are compared. A condition of "0312"
            // matches every item class starting with "03".
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND left(i.item_clsno,2)  = left(@item_clsno,2) ");

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND i.item_brand LIKE @item_brand");

            }

            // grantBranch is placed verbatim inside IN(...) for area logins, so it must already be
            // a comma-separated list of SQL literals.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubling single quotes keeps the branch number inside the quoted literals that the
            // branch-scope clauses build by concatenation. A null branch number becomes an empty
            // string.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");

            // Operator "1001" skips the branch-scope block entirely and sees sheets of every
            // branch. All other operators fall into exactly one of the following cases, checked in
            // order.
            if (currentOperId != "1001")
            {

                if (isAreaLogin)
                {

                    conditionItemStr.Append(" AND left(m.branch_flag,4) IN(" + grantBranch + ")");
                    // On DI sheets this drops those whose branch_no is a four-character branch
                    // with a header other than '0000'. On DO sheets it drops those whose
                    // d_branch_no is such a branch.
                    conditionItemStr.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");

                }
                else if (currentBranchNo == "0000")
                {
                    // Branch "0000" sees rows whose joined branch e has header '0000', with the
                    // same exclusion of four-character branches under other headers.
                    conditionItemStr.Append("  and e.branch_header='0000'  ");
                    conditionItemStr.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");

                }
                else if (IsBranchHeader(currentBranchNo))
                {

                    // For a header branch, this matches the first four characters of branch_flag
                    // against branches listing it as their header, plus the branch itself when its
                    // trade_type is '1'.
                    conditionItemStr.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");

                }
                else if (!string.IsNullOrEmpty(dcm_in_out) && dcm_in_out == "1")
                {
                    // With dcm_in_out = "1", a store sees DO sheets it sent and DI sheets it
                    // received, based on the four-character prefixes of branch_no and d_branch_no.
                    conditionItemStr.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + safeBranchNo + "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + safeBranchNo + "')) ");
                }
                else
                {
                    // Otherwise only sheets whose branch_flag starts with the store's own number
                    // remain.
                    conditionItemStr.Append(" and left(m.branch_flag,4) = '" + safeBranchNo + "' ");

                }

            }
            DataRightType dataRightType = new DataRightType();
            string dataValues = "";
            //确定使用[价格类商品数据权限控制 / (管理类商品)商品数据权限控制]
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            //查看当前操作员是否需要[使用商品数据权限控制：管理类商品or价格类商品]，如果需要得到[控制类型]和[相应数据集]
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataValues);

            // Item data rights apply only when price-type authorization is on. When it is off, no
            // item restriction is added whatever the operator's grants are.
            if (usePriceDataAuthorization)
            {
                if (hasDataGrant)
                {
                    if (dataRightType == DataRightType.BrandRight)  //价格类商品数据权限控制
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            // dataValues is inserted unquoted into IN(...), so it has to arrive as
                            // a list of SQL literals. Here brands must match in full.
                            conditionItemStr.AppendFormat(" AND (i.item_brand IN({0})) ", dataValues);
                        }
                        else
                        {
                            // Brands match on either a one- or two-character prefix. Brand "AB07"
                            // passes if the list holds 'AB' or 'A'.
                            conditionItemStr.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataValues);
                        }
                    }
                    else if (dataRightType == DataRightType.CatagoryRight) //(管理类商品)商品数据权限控制
                    {
                        // Class rights use the same one- or two-character prefix matching against
                        // item_clsno.
                        conditionItemStr.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataValues);
                    }
                }
                else
                {
                    // "1=2" is never true, so an operator without a grant gets an empty report
                    // instead of unrestricted data.
                    conditionItemStr.Append(" AND 1=2");
                }
            }

            string conditionItemStr1 = conditionItemStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionItemStr.ToString()) : "";
            // Replaces {0} with the WHERE text, which then sits between the FROM list and GROUP
            // BY.
            string resStr = string.Format(tmpSql, conditionItemStr1);
            return resStr;
        }



    }


    /// <summary>
    /// 直送调货商品汇总表  - 业务逻辑层
    /// </summary>
    public partial class RptDirectDeliveryQueryItemAppService : BaseReportAppService<RptDirectDeliveryQueryItemDTO>
    {
        /// <summary>
        /// 参数业务
        /// </summary>
        ISysSettingService sysSetSrv = new SysSettingService();  

        /// <summary>
        /// Builds the per-item variant. Its filters, branch scope and data-rights steps are the
        /// same as the class report's. The differences are the grouping by item attributes, the
        /// extra retail-price columns and the absence of a join to the class table.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // As in the class report, only the value "1" enables the send-or-receive store filter.
            string dcm_in_out = sysSetSrv.GetSystemValByVarId("dcm_in_out", "0");
            // sale_total, mosale_total and misale_total use the detail row's sale_price with NULL
            // counted as 0. mo_sale_amt and mi_sale_amt instead multiply by the item master's
            // sale_price. mo_sale_price and mi_sale_price are MAX values, and the ELSE 0 rows make
            // an item with no sheets of that type show 0. The tax_amt example from the class
            // report applies unchanged.
            var tmpSql = @" 
SELECT  i.item_no AS item_no ,  --款号 
        i.item_subno AS item_subno ,  --自编码 
        i.item_size ,
        i.unit_no ,item_picture=max(i.item_picture),
        dbo.fn_get_sup_name(i.main_supcust, 'S') AS sup_name ,
        i.item_name AS item_name , --品名 
        i.item_brand AS item_brand ,--品牌 
        item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand  WHERE item_brand = i.item_brand) , ---品牌
        SUM(d.real_qty * ISNULL(d.sale_price, 0)) AS sale_total ,--售价汇总
        SUM((CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS mosale_total ,
        SUM((CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) * ISNULL(d.sale_price, 0)) AS misale_total ,
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty ELSE 0 END) AS mo_qty ,  ---调出数量 
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty ELSE 0 END) AS mi_qty ,  --调入数量 
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * d.valid_price ELSE 0 END) AS mo_amt , --调出金额  
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * d.valid_price ELSE 0 END) AS mi_amt , --调入金额  
        MAX(CASE m.trans_no WHEN 'DO' THEN d.valid_price ELSE 0 END) AS mo_sale_price ,  ---调出价 
        MAX(CASE m.trans_no WHEN 'DI' THEN d.valid_price ELSE 0 END) AS mi_sale_price , --调入价
        SUM(CASE m.trans_no WHEN 'DO' THEN d.real_qty * i.sale_price ELSE 0 END) AS mo_sale_amt , --调出零售金额  
        SUM(CASE m.trans_no WHEN 'DI' THEN d.real_qty * i.sale_price ELSE 0 END) AS mi_sale_amt ,  --调入零售金额   
        SUM(CASE m.trans_no
              WHEN 'DI'
              THEN d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              WHEN 'DO'
              THEN -d.real_qty * d.valid_price * d.tax / ( 1 + d.tax )
              ELSE 0
            END) AS tax_amt ,--税额
        SUM(CASE m.trans_no
              WHEN 'DO' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mo_amt ,--调出不含税金额
        SUM(CASE m.trans_no
              WHEN 'DI' THEN d.real_qty * d.valid_price / ( 1 + d.tax )
              ELSE 0
            END) AS notax_mi_amt , ---调入不含税金额
        i.item_clsno AS item_clsno ,
        ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname        
FROM    t_bd_item_info i ,
        t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info C
{0}
GROUP BY i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.main_supcust,i.item_brand";


            StringBuilder conditionItemStr = new StringBuilder();


            // Restricts sheets to DO and DI, so every row adds to exactly one side of each in/out
            // column pair.
            conditionItemStr.Append(" AND (m.trans_no = 'DO' OR m.trans_no = 'DI')");
            conditionItemStr.Append(" AND m.approve_flag = '1'");
            conditionItemStr.Append(" AND m.sheet_no = d.sheet_no");
            conditionItemStr.Append(" AND d.item_no = i.item_no");
            // Branch C is joined to the sending branch for DO and to the receiving branch for DI.
            // This decides which side the branch_clsno and branch_header filters test.
            conditionItemStr.Append(@" AND (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = C.branch_no  )
                                OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = C.branch_no ))");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {

                conditionItemStr.Append(" AND m.work_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND m.work_date <= @endDate ");

            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append("  AND m.sheet_no LIKE @sheet_no");

            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND m.branch_no LIKE @branch_no");

            }

            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND m.d_branch_no LIKE @d_branch_no");

            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // The column is written as c.branch_clsno while the table alias is C. SQL Server
                // usually resolves identifiers case-insensitively under its default collations.
                conditionItemStr.Append(" AND c.branch_clsno LIKE @branch_clsno");

            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND i.item_no LIKE @item_no");

            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // As in the class report, a class condition of "0312" keeps every item whose class
                // starts with "03".
                conditionItemStr.Append(" AND left(i.item_clsno,2)  = left(@item_clsno,2) ");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                conditionItemStr.Append(" AND i.item_brand LIKE @item_brand");

            }


            // The granted-branch list must already be a list of SQL literals, because it is
            // concatenated directly into IN(...).
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
            // The operator "1001" bypass and the order of branch-scope cases match the class
            // report, so the two reports cover the same sheets.
            if (currentOperId != "1001")
            {

                if (isAreaLogin)
                {

                    conditionItemStr.Append(" AND left(m.branch_flag,4) IN(" + grantBranch + ") ");
                    conditionItemStr.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else if (currentBranchNo == "0000")
                {
                    conditionItemStr.Append("  and C.branch_header='0000'  ");
                    conditionItemStr.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    //资料总部下有分店
                    conditionItemStr.Append(" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                }
                else if (!string.IsNullOrEmpty(dcm_in_out) && dcm_in_out == "1")
                {
                    // Uses the four-character prefixes: the store as sender on DO sheets and as
                    // receiver on DI sheets.
                    conditionItemStr.Append("  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '" + safeBranchNo + "') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '" + safeBranchNo + "')) ");
                }
                else
                {
                    conditionItemStr.Append(" and left(m.branch_flag,4) = '" + safeBranchNo + "' ");
                }
            }

            DataRightType dataRightType = new DataRightType();
            string dataValues = "";
            //确定使用[价格类商品数据权限控制 / (管理类商品)商品数据权限控制]
            bool usePriceDataAuthorization = UsePriceDataAuthorization();
            //查看当前操作员是否需要[使用商品数据权限控制：管理类商品or价格类商品]，如果需要得到[控制类型]和[相应数据集]
            bool hasDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataValues);

            // The data-rights steps match the class report: no restriction when authorization is
            // off, prefix or full-brand matching when granted, and no rows when not granted.
            if (usePriceDataAuthorization)
            {
                if (hasDataGrant)
                {
                    if (dataRightType == DataRightType.BrandRight)  //价格类商品数据权限控制
                    {
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            conditionItemStr.AppendFormat(" AND (i.item_brand IN({0})) ", dataValues);
                        }
                        else
                        {
                            conditionItemStr.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", dataValues);
                        }
                    }
                    else if (dataRightType == DataRightType.CatagoryRight) //(管理类商品)商品数据权限控制
                    {
                        conditionItemStr.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", dataValues);
                    }
                }
                else
                {
                    // With no grant, this always-false clause returns an empty item list.
                    conditionItemStr.Append(" AND 1=2");
                }
            }

            // The "WHERE 1=1" prefix lets the first appended " AND" clause follow directly. The
            // result fills the template's only format placeholder.
            string conditionItemStr1 = conditionItemStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", conditionItemStr.ToString()) : "";
            string resStr = string.Format(tmpSql, conditionItemStr1);
            return resStr;
        }



    }

}
