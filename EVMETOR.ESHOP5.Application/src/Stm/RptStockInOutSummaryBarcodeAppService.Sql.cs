/*
 * Builds the SQL text and parameters for a stock in/out summary of the t_im_flow movement table,
 * grouped by branch, item and barcode. GetSqlString fills a query template with a WHERE clause
 * built from three sources: the optional filter conditions, the operator's branch scope and the
 * data-authorization rules. It also picks column expressions according to supplier visibility and
 * stock rights. GetParams builds the SqlParameter list from the same conditions dictionary. Both
 * methods test each key with the same present-and-non-blank check, so each @name written into the
 * WHERE text gets a value, and a new filter has to be added to both.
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
    /// 进销存按条码
    /// </summary>
    public partial class RptStockInOutSummaryBarcodeAppService : BaseReportAppService<RptStockInOutSummaryBarcodeDTO>
    {

        /// <summary>
        /// Returns only the SQL text; the values come from GetParams. Operator "1001" gets no
        /// branch restriction, but data authorization still applies to that operator when it is
        /// enabled.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Supplier names are shown when the current branch is "0000" or the branch service
            // returns "1" for it; otherwise sup_name is filled with the literal '****'.
            bool isSupVisible = false;
            BranchService svc = new BranchService();
            if (currentBranchNo == "0000" || svc.GetIsSupVisible(currentBranchNo) == "1")
            {
                isSupVisible = true;
            }
            OperGrantService grantsrv = new OperGrantService();
            // Without stock rights, stock_qty becomes the constant 0.0000 and t_im_barcode_stock
            // is not joined.
            bool hasStockRight = grantsrv.HasStockRight(currentOperId);
            // Placeholders are {0} WHERE clause, {1} sup_name, {2} stock_qty and {3} the optional
            // stock join. Flows with db_no '+' count as in and '-' as out. An average price is
            // amount divided by quantity, or 0 when the quantity sum is zero, and ABS shows each
            // figure as positive whatever sign real_qty has. Example: in rows of 2 at 10 and 3 at
            // 15 give in_qty 5, in_amt 65 and in_avg_price 13. Descriptive columns use MAX because
            // rows are grouped only by branch, item and barcode.
            var tmp = "";
            //条码库存
            tmp = @"
            SELECT  b.branch_no ,
                    b.item_no,
                    b.item_barcode,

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
                    stock_qty={2},
                    max(a.year_no) as year_no,
                    max(code.season_name) as season_name,
                    max(n.color_id) as color_id,
                    max(col.color_name) as color_name,
                    max(n.size_id) as size_id,
                    max(siz.size_name) as size_name
            FROM    t_im_flow b with(nolock)
					inner join t_bd_item_info a  on b.item_no=a.item_no
                    INNER JOIN t_bd_item_barcode n ON b.item_no=n.item_no and b.item_barcode=n.item_barcode
                    left JOIN t_bd_branch_info c ON b.branch_no=c.branch_no
                    LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=a.item_clsno
                    LEFT JOIN t_bd_item_brand br ON br.item_brand=a.item_brand
                    LEFT JOIN t_bd_supcust_info s ON s.supcust_no=a.main_supcust AND s.supcust_flag='S'
                    LEFT JOIN t_bd_season_code code ON a.season_no=code.season_id
                    LEFT join t_bd_color_code col on n.color_id=col.color_id
                    LEFT join t_bd_size_code siz on n.size_id=siz.size_id
                    {3} 
                    LEFT JOIN t_bd_base_code s1 ON s1.type_no = 'S1' AND s1.code_id=a.pro_code1
                    LEFT JOIN t_bd_base_code s2 ON s2.type_no = 'S2' AND s2.code_id=a.pro_code2
                    LEFT JOIN t_bd_base_code s3 ON s3.type_no = 'S3' AND s3.code_id=a.pro_code3
                    LEFT JOIN t_bd_base_code s4 ON s4.type_no = 'S4' AND s4.code_id=a.pro_code4
                    LEFT JOIN t_bd_base_code s5 ON s5.type_no = 'S5' AND s5.code_id=a.pro_code5
                    LEFT JOIN t_bd_base_code s6 ON s6.type_no = 'S6' AND s6.code_id=a.pro_code6
                    {0}
                    group by b.branch_no,b.item_no,b.item_barcode ";


            // The item_stock clause is appended first and unconditionally, so the builder is never
            // empty and the WHERE form below is the one produced.
            StringBuilder sb = new StringBuilder();

            sb.Append(" AND a.item_stock = '1'");

            // Each optional filter is added only when its key exists and its trimmed text is
            // non-blank. The LIKE filters get a trailing % from GetParams, so they match by
            // prefix.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // One item-number value is tested against both the flow's item_no and its
                // sheet_item, with the same prefix pattern.
                sb.Append(" AND (b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.main_supcust LIKE @supcust_no");
            }

            if (conditions.ContainsKey("trans_no") && !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Flows whose memo is either of the two member gift-redemption texts count as
                // transaction type 'LP', so a filter value of 'LP' selects them. Every other flow
                // compares its own trans_no exactly.
                sb.Append(" AND (case when (b.memo='会员兑换礼品' or b.memo='前台会员兑换礼品') then 'LP' else b.trans_no end)=@trans_no");
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb.Append(" AND b.item_barcode LIKE @item_barcode");
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // c is left-joined, so this WHERE test also drops flows whose branch has no
                // t_bd_branch_info row.
                sb.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season, colour and size compare with =, and GetParams adds no wildcard for them.
                sb.Append(" AND a.season_no = @season_id");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND a.year_no LIKE @year_no");
            }
            if (conditions.ContainsKey("barcode") && !string.IsNullOrEmpty(conditions["barcode"].ToObject<string>().Trim()))
            {
                // This tests the barcode table's item_barcode, while the item_barcode key tests
                // the flow row. The inner join makes the two equal, so both keys narrow the same
                // value.
                sb.Append(" AND n.item_barcode LIKE @barcode");
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND n.color_id = @color_id");
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sb.Append(" AND n.size_id = @size_id");
            }

            // The granted branch list is put into IN(...) exactly as returned, with no quoting
            // added here.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);//取出操作员授权
            // Doubling single quotes keeps the branch number one SQL string literal in the
            // concatenated clauses below. Appending "" turns a null branch number into an empty
            // string.
            string safeBranchNo = (currentBranchNo + "").Replace("'", "''");
            // Every branch test below compares the first four characters of b.branch_no.
            if (currentOperId != "1001")//管理员可以看全部
            {
                if (isAreaLogin)
                {
                    // Area login: only granted branches whose header is "0000" and whose
                    // trade_type is not '1'.
                    sb.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else
                {
                    if (currentBranchNo == "0000")
                    {
                        sb.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                    }
                    else
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // A branch header sees the branches that list it as header, plus
                            // itself when its own trade_type is '1'. Any other branch sees only
                            // its own flows.
                            sb.Append(" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                        }
                        else
                        {
                            sb.Append(" and left(b.branch_no,4) = '" + safeBranchNo + "' ");
                        }
                    }
                }
            }

            DataRightType rightType;
            string rightValue;
            // HasGrant is computed in every case, but it is read only when data authorization is
            // switched on.
            bool useGrant = UsePriceDataAuthorization();
            bool HasGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);//判断当前用户是否有数据授权
            if (useGrant)//判断系统是否使用数据授权
            {
                if (HasGrant)
                {
                    if (rightType == DataRightType.Brand)
                    {
                        // When the setting brand_one_level_6bit is "1", whole brand codes are
                        // compared. Otherwise the first two or first one characters of item_brand
                        // are checked against the granted list. Example: brand "0305" passes if
                        // "03" or "0" is granted.
                        string brandOneLevel6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brandOneLevel6Bit == "1")
                        {
                            sb.AppendFormat(" AND (a.item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", rightValue);
                        }                       
                    }
                    else if (rightType == DataRightType.Cls)
                    {
                        // Class rights match the first two or first one characters of item_clsno.
                        // Any other right type adds no clause.
                        sb.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                {
                    // With authorization on and no grant for the operator, 1=2 makes the report
                    // return no rows.
                    sb.Append(" AND 1=2");
                }
            }

            string where = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            // Arguments fill {0} to {3} in order. When hasStockRight is false, both {2} and {3}
            // leave out the st alias, so the query never refers to a table it did not join.
            string sql = string.Format(tmp, where, isSupVisible ? "max(s.sup_name)" : "'****'", hasStockRight ? "max(isnull(st.stock_qty,0.0000))" : "0.0000", hasStockRight ? "LEFT JOIN t_im_barcode_stock st ON b.item_no=st.item_no  and b.item_barcode=st.item_barcode AND b.branch_no=st.branch_no" : "");

            return sql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank beginDate that converts to null falls back to the early default
                // below, which leaves the >= test with almost no effect.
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
                // An end date of today or later is replaced by time when time is given, so flows
                // up to that moment are counted. A past date, or any date with no time, is moved
                // to 23:59:59 of that day so the whole day passes the <= test. A value that
                // converts to null keeps the far-future default.
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate1 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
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
                // Prefix pattern: trimmed input plus %, so branch_no "01" matches "01" and "0101".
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
            if (conditions.ContainsKey("barcode") && !string.IsNullOrEmpty(conditions["barcode"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@barcode", conditions["barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                // Input written as "[code]rest" is cut to the text between the leading '[' and the
                // first ']' and passed with no wildcard, so "[S01]abc" becomes "S01". Any other
                // input becomes a prefix pattern.
                string tmp = conditions["supcust_no"].ToObject<string>().Trim();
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
                // trans_no has no wildcard; the value 'LP' selects the gift-redemption flows that
                // the SQL reclassifies.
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
