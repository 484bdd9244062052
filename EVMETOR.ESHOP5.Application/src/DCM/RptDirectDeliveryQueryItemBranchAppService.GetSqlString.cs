/*
 * Builds the SQL text for a report of approved transfer sheets, either 'DO' (out) or 'DI' (in),
 * summed per sending branch, receiving branch and item. GetSqlString takes a fixed SELECT … GROUP
 * BY template and collects WHERE clauses in a StringBuilder. It then formats those clauses into
 * the template's {0} slot. The clauses come in three layers: fixed joins and sheet status,
 * optional filters taken from the conditions dictionary, and scope limits set by the login kind,
 * system settings and the operator's data grant.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptDirectDeliveryQueryItemBranchAppService : BaseReportAppService<RptDirectDeliveryQueryItemBranchDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Read once with a default of "0". It is used only in the plain-branch case further
            // down, where "1" switches the branch test from branch_flag to the sheet's sending or
            // receiving branch.
            string dcm_in_out = sysSetSrv.GetSystemValByVarId("dcm_in_out", "0");
            // Branch codes are cut to four characters, so sheets whose codes share a prefix are
            // grouped together. Tax is treated as included in valid_price: for qty 2, price 113
            // and tax 0.13, the amount is 226, the pre-tax amount is 226/1.13 = 200 and the tax is
            // 26. In tax_amt that 26 is added for DI and subtracted for DO. Any brace other than
            // {0} in this text would break string.Format below.
            string sql = @" 
SELECT  LEFT(m.branch_no, 4) AS branch_no ,---调出分店编码
        branch_name = ( SELECT  branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.branch_no, 4)) ,--调出分店名称
        LEFT(m.d_branch_no, 4) AS d_branch_no ,--调入分店编码
        d_branch_name = ( SELECT    branch_name FROM t_bd_branch_info WHERE branch_no = LEFT(m.d_branch_no, 4)) ,--调入分店名称
        i.item_no AS item_no ,  --款号 
        i.item_subno AS item_subno ,  --自编码 
        i.item_size ,item_picture=max(i.item_picture),
        i.unit_no ,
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
        ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = i.item_clsno) AS item_clsname,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=i.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=i.pro_code2) as pro_code2,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=i.pro_code3) as pro_code3,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=i.pro_code4) as pro_code4,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=i.pro_code5) as pro_code5,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=i.pro_code6) as pro_code6        
FROM    t_bd_item_info i ,
        t_im_sheet_master m ,
        t_im_sheet_detail d ,
        t_bd_branch_info C
{0}
GROUP BY LEFT(m.branch_no,4),left(m.d_branch_no,4),i.item_no,i.item_subno,i.item_name,i.item_clsno,i.item_size,i.unit_no,i.main_supcust,i.item_brand,i.pro_code1, i.pro_code2, i.pro_code3, i.pro_code4, i.pro_code5, i.pro_code6";

            // These clauses are always present. Besides filtering on type and approval, they join
            // the comma-listed tables: detail to master by sheet_no, item to detail by item_no.
            // Branch C is the sending branch for DO and the receiving branch for DI.
            StringBuilder queryStr = new StringBuilder();
            queryStr.Append(" AND (m.trans_no = 'DO' OR m.trans_no = 'DI')");
            queryStr.Append(" AND m.approve_flag = '1'");
            queryStr.Append(" AND m.sheet_no = d.sheet_no");
            queryStr.Append(" AND d.item_no = i.item_no");
            queryStr.Append(@" AND (( m.trans_no = 'DO' AND LEFT(m.branch_no, 4) = C.branch_no  )
                                OR ( m.trans_no = 'DI' AND LEFT(m.d_branch_no, 4) = C.branch_no ))");
            // Only the placeholder goes into the text, so the date value is never spliced into the
            // SQL string.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                queryStr.Append(" AND m.work_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                queryStr.Append(" AND m.work_date <= @endDate ");
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                queryStr.Append("  AND m.sheet_no LIKE @sheet_no");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                queryStr.Append(" AND m.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                queryStr.Append(" AND m.d_branch_no LIKE @d_branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Because of the C join above, this tests the class of the sending branch for DO
                // sheets and of the receiving branch for DI sheets.
                queryStr.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                queryStr.Append(" AND i.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                queryStr.Append(" AND i.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                queryStr.Append(" AND i.item_brand LIKE @item_brand");
            }
            // The result is used only inside the IN(...) of the area-login case, so it must
            // already be a valid SQL value list.
            string senior_userFlag = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // When the operator id is "1001", none of the branch-scope clauses below are added.
            if (currentOperId != "1001")
            {
                // Doubling single quotes keeps the branch code inside the quoted literals built
                // below, and a null branch becomes an empty string.
                string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
                if (isAreaLogin)//大区登录
                {
                    queryStr.Append($" AND left(m.branch_flag,4) IN({senior_userFlag})");
                    // Drops DI sheets sent from, and DO sheets sent to, any four-character branch
                    // whose branch_header is not '0000'.
                    queryStr.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else if (currentBranchNo == "0000")//公司账号登录
                {
                    // Keeps only sheets whose C branch (sender for DO, receiver for DI) has
                    // branch_header '0000'. The next clause adds the same exclusion as the area
                    // case.
                    queryStr.Append("  and C.branch_header='0000'");
                    queryStr.Append(" and ((m.trans_no='DI' and m.branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )) or (m.trans_no='DO' and m.d_branch_no not in (select branch_no from t_bd_branch_info where branch_header!='0000' and len(branch_no)=4 )))");
                }
                else if (IsBranchHeader(currentBranchNo))//管理总部登录
                {
                    // Covers the branches whose header is the current branch, plus the current
                    // branch itself when its trade_type is '1'.
                    queryStr.Append($" and left(m.branch_flag,4) in (select branch_no from t_bd_branch_info where branch_header='{safeBranchNo}' or ( trade_type='1' and branch_no='{safeBranchNo}')) ");
                }
                else if (!string.IsNullOrEmpty(dcm_in_out) && dcm_in_out == "1")
                {
                    // Shows DO sheets sent from this branch and DI sheets received into it,
                    // whatever branch_flag holds.
                    queryStr.Append($"  and ((m.trans_no = 'DO' and left(m.branch_no,4) = '{safeBranchNo}') or (m.trans_no = 'DI' and left(m.d_branch_no,4) = '{safeBranchNo}')) ");
                }
                else
                {
                    // Default scope: the first four characters of the sheet's branch_flag must
                    // equal the login branch.
                    queryStr.Append($" and left(m.branch_flag,4) = '{safeBranchNo}' ");
                }
            }
            DataRightType type;
            string grantDataCode;
            // With price data authorization on, an operator without a data grant gets "1=2", which
            // returns no rows. With it off, no grant clause is added.
            bool priceAuthorization = UsePriceDataAuthorization();
            var hasDataGrant = CheckDataGrant(currentOperId, out type, out grantDataCode);
            if (priceAuthorization)
            {
                if (hasDataGrant)
                {
                    if (type == DataRightType.品牌)
                    {
                        // grantDataCode is inserted directly into IN(...), so it must already be a
                        // SQL value list.
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            queryStr.AppendFormat(" AND (i.item_brand IN({0})) ", grantDataCode);
                        }
                        else
                        {
                            // A granted code such as "A1" matches brands that begin with "A1". A
                            // one-character grant such as "A" matches brands that begin with "A",
                            // through the one-character test.
                            queryStr.AppendFormat(" AND (left(i.item_brand,2) IN({0}) OR  left(i.item_brand,1) IN({0})) ", grantDataCode);
                        }
                    }
                    else if (type == DataRightType.类别)
                    {
                        // Works like the brand prefix match, but on the first one or two
                        // characters of the item class. Any other grant type adds no clause.
                        queryStr.AppendFormat(" AND (left(i.item_clsno,2) IN({0}) OR left(i.item_clsno,1) IN({0})) ", grantDataCode);
                    }
                }
                else
                {
                    queryStr.Append(" AND 1=2");
                }
            }
            // queryStr always holds the fixed clauses, so the WHERE branch is the one taken. The
            // "1=1" lets every appended clause begin with AND.
            string whereStr = queryStr.Length > 0 ? string.Format(" WHERE 1=1 {0}", queryStr.ToString()) : "";
            // Places the WHERE text ahead of the template's GROUP BY.
            string sqlStr = string.Format(sql, whereStr);
            return sqlStr;
        }

    }


}
