/*
 * Builds the SQL text and parameters for a stock in/out summary of the t_im_flow movement table,
 * grouped by branch and two-character item class. GetSqlString puts a WHERE clause into a fixed
 * template. That clause is built from the optional filters, the operator's branch scope and the
 * data-authorization rules. GetParams produces the SqlParameter list for the same conditions. Each
 * filter key is tested the same way in both methods, so the @names in the SQL and the supplied
 * parameters stay in step, and a new filter has to be added to both.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 进销存按店铺大类
    /// </summary>
    public partial class RptStockInOutSummaryBigClassAppService : BaseReportAppService<RptStockInOutSummaryBigClassDTO>
    {

        /// <summary>
        /// Returns only the SQL text. Operator "1001" skips the branch scope but not data
        /// authorization.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            bool isSupVisible = false;
            BranchService svc = new BranchService();
            // Supplier visibility is true for branch "0000" or when the branch service returns
            // "1".
            if (currentBranchNo == "0000" || svc.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }
            var tmp = "";
            // {0} receives the WHERE clause. The class join uses the first two characters of
            // item_clsno and only two-character class codes, so an item in class "0102" is counted
            // under "01". Items whose two-character class has no row fall into a group with a null
            // class. Quantities, amounts and averages come from the '+' and '-' sums, with 0 as
            // the average when a quantity sum is zero.
            tmp = @"
            SELECT  b.branch_no ,
                    c.branch_name ,  
                    ABS(sum(case when b.db_no = '+' then b.real_qty else 0 end)) AS in_qty,
					ABS(round((case when sum(case when b.db_no = '+' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '+' then b.real_qty else 0 end) end),2)) AS in_avg_price,
                    ABS(round(sum(case when b.db_no = '+' then b.real_qty * b.price else 0 end),2)) AS in_amt,						                    
					ABS(sum(case when b.db_no = '-' then b.real_qty else 0 end)) AS out_qty,
					ABS(round(sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end),2)) AS out_amt,
					ABS(round((case when sum(case when b.db_no = '-' then b.real_qty else 0 end) = 0 then 0 else sum(case when b.db_no = '-' then b.real_qty * b.price else 0 end)/sum(case when b.db_no = '-' then b.real_qty else 0 end) end),2)) AS out_avg_price,   					
                    cls.item_clsno ,
                    cls.item_clsname AS item_clsname
            FROM    t_im_flow b  with(nolock)
                    INNER JOIN t_bd_item_info a  ON b.item_no=a.item_no
                    left JOIN t_bd_branch_info c ON b.branch_no=c.branch_no
                    LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=LEFT(a.item_clsno,2) and LEN(cls.item_clsno)=2 
                    LEFT JOIN t_bd_item_brand br ON br.item_brand=a.item_brand
                    LEFT JOIN t_bd_supcust_info s ON s.supcust_no=a.main_supcust AND s.supcust_flag='S'
                    {0}
                     group by b.branch_no ,c.branch_name,cls.item_clsno ,
                    cls.item_clsname";


            // The item_stock clause is always added, so the builder is non-empty and the WHERE
            // form below is produced.
            StringBuilder sb11 = new StringBuilder();

            sb11.Append(" AND a.item_stock = '1'");

            // A filter is added only when its key exists with non-blank trimmed text, which is the
            // same test GetParams uses. The LIKE filters become prefix matches through the % added
            // there.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND b.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND b.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND b.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // One item-number pattern is tested against both item_no and sheet_item.
                sb11.Append(" AND (b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND a.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND a.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND a.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Gift-redemption memos count as 'LP'; other flows use their own trans_no.
                sb11.Append(" AND (case when (b.memo='会员兑换礼品' or b.memo='前台会员兑换礼品') then 'LP' else b.trans_no end)=@trans_no");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND b.item_barcode LIKE @item_barcode");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // Because c is left-joined, this test also removes flows whose branch has no
                // t_bd_branch_info row.
                sb11.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season compares exactly; year uses a prefix pattern.
                sb11.Append(" AND a.season_no = @season_id");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb11.Append(" AND a.year_no LIKE @year_no");
            }

            // The granted branch list goes into IN(...) unchanged.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//取出操作员授权
            // Single quotes are doubled so the branch number stays one literal in the concatenated
            // SQL; a null becomes an empty string.
            string safeBranchNo = (currentBranchNo + "").Replace("'", "''");
            // Branch tests compare the first four characters of b.branch_no.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area login: granted branches that have header "0000" and a trade_type other
                    // than '1'.
                    sb11.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        sb11.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A branch header covers the branches that list it as header, plus
                            // itself if its trade_type is '1'. Other branches see only their own
                            // flows.
                            sb11.Append(" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            sb11.Append(" and left(b.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }

            DataRightType rightType;
            string rightValue;
            bool useGrant = UsePriceDataAuthorization();
            // The grant is looked up in every case but is used only inside the useGrant block.
            bool HasGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);//判断当前用户是否有数据授权
            if (useGrant)//判断系统是否使用数据授权
            {
                if (HasGrant)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // The setting value "1" compares whole brand codes. Otherwise the first
                        // two or first one characters are matched, so brand "0305" passes with
                        // "03" or "0" granted.
                        string brandOneLevel6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel6Bit == "1")
                        {
                            sb11.AppendFormat(" AND (a.item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            sb11.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", rightValue);
                        }
                    }
                    else if (rightType == DataRightType.Cls)
                    {
                        // Class rights use the same two-character or one-character prefix test on
                        // item_clsno.
                        sb11.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                {
                    // Authorization on with no grant gives an empty result through 1=2.
                    sb11.Append(" AND 1=2");
                }
            }

            string where = sb11.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb11.ToString()) : "";

            string sql = string.Format(tmp, where, isSupVisible ? "s.sup_name" : "'****'");

            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A beginDate that converts to null keeps the early default.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate1 = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate != null)
                {
                    beginDate1 = (DateTime)beginDate;
                }

                parameters.Add(new SqlParameter("@beginDate", beginDate1));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later becomes time when time is given. Otherwise the
                    // date is moved to 23:59:59 so the whole day is included.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate1 = (DateTime)time;
                    }
                    else
                    {
                        endDate1 = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parameters.Add(new SqlParameter("@endDate", endDate1));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed input plus % gives a prefix match.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string tmp = conditions["supcust_no"].ToObject<string>().Trim();
                // "[code]rest" becomes exactly the code between the brackets, for example "[7]x"
                // gives "7". Other text becomes a prefix pattern.
                if (tmp.IndexOf('[') == 0 && tmp.Contains('[') && tmp.Contains(']'))
                {
                    tmp = tmp.Substring(1, tmp.IndexOf(']') - 1);
                    parameters.Add(new SqlParameter("@supcust_no", tmp));
                }
                else
                {
                    parameters.Add(new SqlParameter("@supcust_no", tmp + "%"));
                }
            }

            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Exact match; 'LP' selects the reclassified gift-redemption flows.
                parameters.Add(new SqlParameter("@trans_no", conditions["trans_no"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }


            return parameters;
        }

    }
}
