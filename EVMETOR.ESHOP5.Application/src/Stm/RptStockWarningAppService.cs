/*
 * Builds the stock warning report. GetSqlString assembles one SQL query over barcode stock joined
 * with per-barcode stock targets, item, branch and lookup tables, and keeps only rows whose
 * quantity falls outside the target range. Optional request filters, the operator's branch scope
 * and any data grant are appended as a WHERE fragment, and GetParams supplies the matching
 * SqlParameter values under the same key checks. GetSqlString stores the login branch in a field
 * that GetParams reads, so GetSqlString must run first on the same instance. GetSumSqlString and
 * GetDefaultSort give the base report class its totals and default ordering, and
 * RptStockWarningDTO receives each row by column name.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Ungrouped stock warning list; only stock_qty and pur_qty are totalled.
    /// </summary>
    public class RptStockWarningAppService : BaseReportAppService<RptStockWarningDTO>
    {
        /// <summary>登录门店：GetSqlString 记下，GetParams 以 @login_branch_no 传给 SQL</summary>
        private string _loginBranchNo;

        /// <summary>
        /// 条码库存低于库存上下限（t_im_stock_target）下限的为预警商品（stock_flag 1），高于上限的为呆滞商品（2）；
        /// 进货在途取已审核未完成采购订单（PO）的未到货数量。{0} 为条件。
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // When this is false, the query selects the literal '****' as sup_name instead of the
            // supplier's name. The column alias stays the same, so the DTO and the rest of the
            // query do not change.
            bool isSupVisible = currentBranchNo == "0000" || new BranchService().GetIsSupVisible(currentBranchNo) == "1";
            // The final WHERE keeps only rows outside the range, so the CASE only has to test the
            // lower bound: with min 5 and max 20, a stock of 3 gives flag '1', 25 gives '2', and
            // 12 is dropped. The pio subquery sums qty minus qty2 per branch and barcode, so an
            // order line of 10 with qty2 of 4 adds 6 to pur_qty. The branch table h is joined on
            // the first four characters of c.branch_no, which the scope clauses below rely on.
            string sql = @"select c.branch_no, dbo.fn_get_branch_name(c.branch_no) as branch_name,
                a.item_clsno, dbo.fn_get_cls_name(a.item_clsno) as item_clsname, a.item_no, a.item_subno, a.item_size, a.item_name,
                c.stock_qty, t.max_qty, t.min_qty,
                stock_flag = case when c.stock_qty < t.min_qty then '1' else '2' end,
                pur_qty = isnull(pio.pur_qty, 0),
                " + (isSupVisible ? "sup.sup_name" : "'****' as sup_name") + @",
                s1.code_name as pro_code1, s2.code_name as pro_code2, s3.code_name as pro_code3,
                s4.code_name as pro_code4, s5.code_name as pro_code5, s6.code_name as pro_code6,
                c.item_barcode, b.color_id, b.size_id, clr.color_name, sz.size_name, a.year_no, a.season_no, ss.season_name
            from t_im_barcode_stock c
            inner join t_im_stock_target t on t.branch_no = c.branch_no and t.item_no = c.item_no and t.item_barcode = c.item_barcode
            inner join t_bd_item_info a on a.item_no = c.item_no
            inner join t_bd_branch_info h on h.branch_no = left(c.branch_no,4)
            left join t_bd_item_barcode b on b.item_no = c.item_no and b.item_barcode = c.item_barcode
            left join t_bd_color_code clr on clr.color_id = b.color_id
            left join t_bd_size_code sz on sz.size_id = b.size_id
            left join t_bd_season_code ss on ss.season_id = a.season_no
            left join t_bd_supcust_info sup on sup.supcust_no = a.main_supcust and sup.supcust_flag = 'S'
            left join t_bd_base_code s1 on s1.type_no = 'S1' and s1.code_id = a.pro_code1
            left join t_bd_base_code s2 on s2.type_no = 'S2' and s2.code_id = a.pro_code2
            left join t_bd_base_code s3 on s3.type_no = 'S3' and s3.code_id = a.pro_code3
            left join t_bd_base_code s4 on s4.type_no = 'S4' and s4.code_id = a.pro_code4
            left join t_bd_base_code s5 on s5.type_no = 'S5' and s5.code_id = a.pro_code5
            left join t_bd_base_code s6 on s6.type_no = 'S6' and s6.code_id = a.pro_code6
            left join (select m.branch_no, q.item_no, q.item_barcode, sum(q.qty - isnull(q.qty2, 0)) as pur_qty
                from t_pm_sheet_master m inner join t_im_sheet_barcode_qty q on m.sheet_no = q.sheet_no
                where m.trans_no = 'PO' and m.approve_flag = '1' and m.order_status in ('0','1')
                group by m.branch_no, q.item_no, q.item_barcode) pio
                on pio.branch_no = c.branch_no and pio.item_no = c.item_no and pio.item_barcode = c.item_barcode
            where a.item_stock = '1' and (c.stock_qty < t.min_qty or c.stock_qty > t.max_qty) {0}";

            // Each clause names a parameter that GetParams adds only under the identical key and
            // blank check. If the two methods disagree, the query references an undeclared
            // parameter, or it gets a parameter it never uses.
            StringBuilder where = new StringBuilder();
            // 与 GetParams 的判断一致
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.main_supcust LIKE @main_supcust");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.item_subno LIKE @item_subno");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                where.Append(" AND c.item_barcode LIKE @item_barcode");
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.color_id = @color_id");
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND b.size_id = @size_id");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.year_no LIKE @year_no");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                where.Append(" AND a.season_no = @season_id");
            }

            // This must be set before GetParams runs, because GetParams binds @login_branch_no
            // from this field. If GetParams runs first, the parameter is bound as an empty string.
            _loginBranchNo = currentBranchNo;
            // Operator "1001" gets no branch scope clause at all and so sees every branch the
            // joins allow.
            if (currentOperId != "1001")
            {
                // There are four branch scopes. An area login is limited to the prefixes returned
                // by GetGrantBranch, whose list is spliced into the IN. Login branch "0000" is
                // limited to branches whose header is "0000" and whose trade_type is not '1'. A
                // branch header is limited to the branches it heads, plus itself when its
                // trade_type is '1'. Any other branch sees only its own four-character prefix.
                if (isAreaLogin)
                {
                    where.Append(" AND left(c.branch_no,4) IN(" + GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true) + ") and h.branch_header='0000' and h.trade_type!='1' ");
                }
                else if (currentBranchNo == "0000")
                {
                    where.Append("  and h.branch_header='0000' and h.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    where.Append(" and left(c.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header=@login_branch_no or ( trade_type='1' and branch_no=@login_branch_no)) ");
                }
                else
                {
                    where.Append(" and left(c.branch_no,4) = @login_branch_no ");
                }
            }

            DataRightType rightType;
            string rightValue;
            // The grant is looked up in every case, but it only changes the query when
            // UsePriceDataAuthorization returns true. Otherwise rightType and rightValue are
            // ignored.
            bool hasGrant = CheckDataGrant(currentOperId, out rightType, out rightValue);
            if (UsePriceDataAuthorization())
            {
                // With authorization on and no grant, the always-false 1=2 makes the report return
                // no rows, not every row.
                if (!hasGrant)
                {
                    where.Append(" AND 1=2");
                }
                else if (rightType == DataRightType.Brand)
                {
                    // rightValue is inserted verbatim into IN(...), so it must already be a SQL
                    // value list. With this setting equal to "1", the whole brand code must be in
                    // the list. Otherwise brand "0123" passes if either "01" or "0" is in it.
                    if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                    {
                        where.AppendFormat(" AND (a.item_brand IN({0})) ", rightValue);
                    }
                    else
                    {
                        where.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ", rightValue);
                    }
                }
                else if (rightType == DataRightType.Class)
                {
                    where.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ", rightValue);
                }
            }
            // Every appended clause starts with AND or and, so it extends the fixed conditions
            // where {0} stands. The SQL text has no other braces; a literal brace added to it
            // would make string.Format throw.
            return string.Format(sql, where);
        }

        /// <summary>
        /// Both aliases name columns in the report query's select list. Flags, bounds and text
        /// columns are not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Aliases must match the DTO properties stock_qty and pur_qty.
            return "SUM(stock_qty) AS stock_qty,SUM(pur_qty) AS pur_qty";
        }

        /// <summary>
        /// Only item_no is sorted on, so rows for one item across branches or barcodes have no
        /// defined order among themselves.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Same rule as the stock query: absent or blank filters add no parameter, and a JSON null
        /// value would throw on Trim().
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            //条件
            List<SqlParameter> parms = new List<SqlParameter>();

            // Branch filtering is a prefix match: an input of "01" becomes "01%" and matches every
            // branch code that starts with 01.
            if (conditions.ContainsKey("branch_no")
                 && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no")
                 && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())
                )
            {
                // Unlike the stock query, item_no here matches anywhere in the code, not only as a
                // prefix.
                parms.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + '%'));
            }

            // Class, sub number, barcode and year all use the same prefix form: the trimmed value
            // followed by %.
            if (conditions.ContainsKey("item_clsno")
                 && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("supcust_no")
                 && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())
                )
            {
                // The supcust_no condition is bound as @main_supcust, a prefix match on the main
                // supplier, with no "[code]" handling.
                parms.Add(new SqlParameter("@main_supcust", conditions["supcust_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Always a prefix match; the multi-select and brand-level settings used by the
                // stock query are not read here.
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%')); //like查询
            }

            if (conditions.ContainsKey("item_subno")
                 && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }


            if (conditions.ContainsKey("item_barcode")
                 && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("color_id")
                 && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim())
                )
            {
                // Colour and size are exact matches.
                parms.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("size_id")
                 && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("year_no")
                 && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }

            // The season filter is an exact match against the item's season_no column, not a
            // prefix.
            if (conditions.ContainsKey("season_id")
                 && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            // This parameter is always added, even when no scope clause uses it. The ?? keeps its
            // value from being null, because a null SqlParameter value is treated as not supplied.
            parms.Add(new SqlParameter("@login_branch_no", _loginBranchNo ?? string.Empty));
            return parms;
        }
    }

    /// <summary>
    /// Property names match the query's column aliases exactly, so renaming either side breaks the
    /// mapping. pur_qty is wrapped in isnull in the query, so it always arrives with a value, even
    /// though it is nullable here.
    /// </summary>
    public class RptStockWarningDTO : BaseReportDTO
    {
        /// <summary>
        /// 部门|门店编码
        /// </summary>
        public string branch_no { get; set; }


        /// <summary>
        /// 部门|门店名称
        /// </summary>
        public string branch_name { get; set; }


        /// <summary>
        /// 商品类别编码
        /// </summary>
        public string item_clsno { get; set; }


        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string item_clsname { get; set; }


        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }


        /// <summary>
        /// 代码
        /// </summary>
        public string item_subno { get; set; }

        public string item_size { get; set; }


        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }


        /// <summary>
        /// 门店库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }


        /// <summary>
        /// 库存数量上限
        /// </summary>
        public decimal? max_qty { get; set; }


        /// <summary>
        /// 库存数量下限
        /// </summary>
        public decimal? min_qty { get; set; }


        /// <summary>
        /// 库存标志（1 预警商品 2 呆滞商品）
        /// </summary>
        public string stock_flag { get; set; }


        /// <summary>
        /// 进货在途数量
        /// </summary>
        public decimal? pur_qty { get; set; }

        /// <summary>
        /// 根据商品编码查找供应商档案表联系人
        /// </summary>
        public string sup_name { get; set; }

        //自定义分类1
        public string pro_code1 { get; set; }
        //自定义分类2
        public string pro_code2 { get; set; }
        //自定义分类3
        public string pro_code3 { get; set; }
        //自定义分类4
        public string pro_code4 { get; set; }
        //自定义分类5
        public string pro_code5 { get; set; }
        //自定义分类6
        public string pro_code6 { get; set; }

        //条码
        public string item_barcode { get; set; }

        //颜色
        public string color_id { get; set; }

        //尺码
        public string size_id { get; set; }

        //颜色名称
        public string color_name { get; set; }

        //尺码名称
        public string size_name { get; set; }

        //年份
        public string year_no { get; set; }

        //季节代码
        public string season_no { get; set; }

        //季节名称
        public string season_name { get; set; }
    }
}
