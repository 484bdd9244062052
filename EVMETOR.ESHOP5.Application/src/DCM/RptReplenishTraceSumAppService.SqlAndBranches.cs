/*
 * Builds the SQL text for a replenishment trace summary report and provides two branch lookups for
 * report filters. GetSqlString fills a fixed SELECT template through four numbered placeholders:
 * two WHERE clauses for the two unioned sheet sources, one for the branch-item level and one for
 * data-right filtering. The named parameters such as @beginDate are only referenced here, so the
 * caller must bind them. QueryBranchById and QueryBranches stack LINQ filters on t_bd_branch_info
 * by login scope, chain-store type and trade-type lists. Both then left join each branch's apply
 * branch into BranchDTO rows, and QueryBranches can also count and page.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptReplenishTraceSumAppService : BaseReportAppService<RptReplenishTraceSumDTO>
    {
        /// <summary>
        /// Returns SQL text, not results, for the base report class to run. Conditions only decide
        /// which clauses are added; their values travel as named parameters, while the branch
        /// number, grant list and data-right value are written into the text itself.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Doubles each single quote so the branch number can sit inside the quoted literals
            // below, e.g. A'B becomes A''B; a null branch number becomes an empty string.
            string safeBranchNo = (currentBranchNo ?? "").Replace("'", "''");
            // The template is passed through string.Format at the end, so {0} to {3} are the
            // placeholders, and any other brace added to this text must be doubled or Format
            // throws.
            string fargmentSql =
@" 
SELECT  a.item_no ,
        b.item_name ,
        b.unit_no ,
        b.item_size ,
        b.item_subno ,
        d.item_clsname ,
        b.item_clsno ,item_picture=max(b.item_picture),
        SUM(a.real_qty) AS real_qty ,
        SUM(a.real_amt) AS real_amt ,";
            // Stock is summed over every stock row whose branch number starts with the current
            // branch's four-character code.
            fargmentSql += $"    (select sum(isnull(stock_qty,0)) from t_im_branch_stock where a.item_no = t_im_branch_stock.item_no AND left(t_im_branch_stock.branch_no,4)='{safeBranchNo}') as stock_qty,";
            // Converts the same stock sum into purchase units by dividing by purchase_spec when it
            // is non-zero, e.g. 240 in stock with purchase_spec 12 gives 20; a zero or null spec
            // leaves the raw quantity.
            fargmentSql += $"    (select ( CASE WHEN ISNULL(b.purchase_spec, 0) = 0 THEN sum(isnull(stock_qty,0))  ELSE sum(isnull(stock_qty,0)) / ISNULL(b.purchase_spec, 0) END ) from t_im_branch_stock where a.item_no = t_im_branch_stock.item_no AND left(t_im_branch_stock.branch_no,4)='{safeBranchNo}') as stock_large_qty,";
            // pro_code1 to pro_code6 are turned into names by looking them up under type S1 to S6.
            // In the inner union, {0} filters the t_pm rows, grouped by branch_no, and {1} filters
            // the t_im rows, grouped by d_branch_no renamed to branch_no. Amount is quantity times
            // valid_price in both.
            fargmentSql += @" SUM(a.large_qty) AS large_qty ,
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=b.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=b.pro_code2) as pro_code2,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=b.pro_code3) as pro_code3,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=b.pro_code4) as pro_code4,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=b.pro_code5) as pro_code5,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=b.pro_code6) as pro_code6,
        b.main_supcust as main_supcust,e.sup_name
FROM    ( SELECT    A.branch_no ,
                    D.branch_name ,
                    A.item_no ,
                    SUM(A.real_qty) AS real_qty ,
                    SUM(A.real_amt) AS real_amt,
                            ( CASE WHEN ISNULL(C.purchase_spec, 0) = 0
                           THEN SUM(A.real_qty)
                           ELSE SUM(A.real_qty) / ISNULL(C.purchase_spec, 0)
                      END ) AS large_qty 
          FROM      ( SELECT    branch_no ,
                                item_no ,
                                SUM(b.real_qty) AS real_qty ,
                                SUM( b.real_qty * b.valid_price) AS real_amt
                      FROM      t_pm_sheet_detail b
                                INNER JOIN t_pm_sheet_master c ON b.sheet_no = c.sheet_no
                      {0}
                      GROUP BY  branch_no ,
                                item_no
                      UNION ALL
                      SELECT    d_branch_no AS branch_no ,
                                item_no ,
                                SUM(b.real_qty) AS real_qty ,
                                SUM( b.real_qty * b.valid_price) AS real_amt
                      FROM      t_im_sheet_detail b
                                INNER JOIN t_im_sheet_master c ON b.sheet_no = c.sheet_no
                      {1}
                      GROUP BY  d_branch_no ,
                                item_no
                    ) AS A ";
            // {2} applies at the branch-item level, where the aliases are A, C and D; {3} applies
            // at the outer level, where a, b, d and e exist, so a filter must be appended to the
            // builder whose aliases it uses.
            fargmentSql += @"
                    LEFT JOIN t_bd_item_info C ON A.item_no = C.item_no
                    LEFT JOIN t_bd_branch_info D ON A.branch_no = D.branch_no
                    {2}
          GROUP BY  A.branch_no ,
                    A.item_no ,
                    C.purchase_spec ,
                    D.branch_name
        ) a
        LEFT JOIN t_bd_item_info b ON a.item_no = b.item_no
        LEFT JOIN t_bd_item_cls d ON b.item_clsno = d.item_clsno
        LEFT JOIN t_bd_supcust_info e ON b.main_supcust = e.supcust_no
        {3}
GROUP BY b.item_clsno ,
        d.item_clsname ,
        a.item_no ,
        b.purchase_spec,
        b.item_name ,
        b.item_subno ,
        b.unit_no ,
        b.item_size,pro_code1,pro_code2,pro_code3,pro_code4,pro_code5,pro_code6,main_supcust,e.sup_name";
            // Builders map to placeholders in the order used by the final Format call: sale to
            // {0}, purchase to {1}, whereSql to {2}, authWhereSql to {3}.
            StringBuilder saleWhereSql = new StringBuilder();
            StringBuilder purWhereSql = new StringBuilder();
            StringBuilder whereSql = new StringBuilder();
            StringBuilder authWhereSql = new StringBuilder();
            // Fixed rules for the first source: trans_no DY, approved, order_status neither 5 nor
            // 3, and valid_date not before today. Both dates are turned into yyyy-mm-dd strings,
            // so the comparison is by day and ignores the time.
            saleWhereSql.Append(" AND c.trans_no = 'DY'");
            saleWhereSql.Append(" AND c.order_status <>'5' ");
            saleWhereSql.Append(" AND c.approve_flag = '1'");
            saleWhereSql.Append(" AND CONVERT(VARCHAR(10), c.valid_date, 121) >= CONVERT(VARCHAR(10), GETDATE(), 121)");
            //销售单状态只要不是作废即可
            saleWhereSql.Append(" AND c.order_status <>'3' ");

            //采购入库，未出库
            purWhereSql.Append(" AND c.trans_no = 'AP'");
            // The purchase source likewise needs approved sheets whose status is not 3.
            purWhereSql.Append(" AND c.approve_flag = '1'");
            purWhereSql.Append(" AND c.order_status <> '3'");
            
            // Keeps whereSql non-empty from the start, so {2} always receives a WHERE clause; rows
            // with a zero summed quantity are dropped before regrouping.
            whereSql.Append(" AND a.real_qty<>0");
            #region where拼接
            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty, so a blank date leaves that side of the range open.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                //销售
                saleWhereSql.Append(" AND c.work_date >= @beginDate ");
                //采购
                purWhereSql.Append(" AND c.work_date >= @beginDate ");
            }

            // The end date bounds both sources inclusively on work_date.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                //销售
                saleWhereSql.Append(" AND  c.work_date <= @endDate ");
                //采购
                purWhereSql.Append(" AND  c.work_date <= @endDate ");
            }

            // The sale source compares branch_no with c.d_branch_no, the purchase source compares
            // it with c.branch_no, and the d_branch_no filter below is swapped the same way. LIKE
            // lets a caller pass a pattern.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                //销售
                saleWhereSql.Append(" AND c.d_branch_no LIKE @branch_no");
                //采购
                purWhereSql.Append(" AND c.branch_no LIKE @branch_no");
            }
            // Matched against c.branch_no for the sale source and c.d_branch_no for the purchase
            // source.
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                //销售
                saleWhereSql.Append(" AND c.branch_no LIKE @d_branch_no");
                //采购
                purWhereSql.Append(" AND c.d_branch_no LIKE @d_branch_no");
            }
           

            // The item filters go into {2} because item_clsno and item_brand come from alias C,
            // which is joined only at that level.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                //商品
                whereSql.Append(" AND C.item_clsno LIKE @item_clsno");
            }
            // Brand is matched with LIKE on the item row joined at the branch-item level.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //商品
                whereSql.Append(" AND C.item_brand LIKE @item_brand");
            }
            // Item number is matched on the unioned rows, before they are joined to item data.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                //商品
                whereSql.Append(" AND A.item_no LIKE @item_no");
            }
            #endregion

            // The grant list is fetched before the operator checks and is used only in the area
            // branch, where it is spliced unchanged into an IN list.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Operator 1001 gets no branch scope clause; every other operator gets exactly one of
            // the four cases below.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Area login: the first four characters of each branch number must appear in
                    // the grant list.
                    whereSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                }
                else if (currentBranchNo == "0000")
                {
                    // Login branch 0000: only four-character branch numbers whose header is 0000
                    // are kept.
                    whereSql.Append(" and (a.branch_no in (select branch_no from t_bd_branch_info where branch_header='0000' and len(branch_no)=4 ))");
                }
                else if (this.IsBranchHeader(currentBranchNo))
                {
                    // Header branch: keeps branches whose header is the current branch, plus the
                    // current branch itself when its trade_type is 1, compared on the first four
                    // characters.
                    whereSql.Append(" and left(a.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                }
                else
                {
                    // Any other branch sees only rows whose branch number starts with its own
                    // code.
                    whereSql.Append(" and left(a.branch_no,4) = '" + safeBranchNo + "' ");
                }
            }

            #region 权限拼接
            //商品
            DataRightType dataRightType;
            string dataRightValue;
            // Data-right filtering applies only when price data authorization is on; otherwise
            // authWhereSql stays empty and {3} is replaced by nothing.
            bool usePriceDataAuthorization = this.UsePriceDataAuthorization();
            // Returns whether the operator has a grant and, through the out values, whether it is
            // by brand or item class and the list of codes written into the IN clauses.
            bool isAllRight = this.CheckDataGrant(currentOperId, out dataRightType, out dataRightValue);
            if (usePriceDataAuthorization)
            {
                if (isAllRight)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        //启用品牌6位编码验证
                        string brandIs6Bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"); //品牌是否6位编码
                        // With the brand_one_level_6bit setting (default 0) at 1, brands must
                        // match the listed codes exactly; otherwise their first one or two
                        // characters are checked against the list.
                        if (brandIs6Bit == "1")
                        {
                            authWhereSql.AppendFormat(" AND (b.item_brand IN({0})) ", dataRightValue);
                        }
                        else
                        {
                            authWhereSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dataRightValue);
                        }

                    }
                    else if (dataRightType == DataRightType.ItemCls)
                    {
                        // Item class rights check the first one or two characters of the class
                        // number, so a granted top-level code covers its subclasses.
                        authWhereSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dataRightValue);
                    }

                }
                else
                {
                    // Without a grant the always-false 1=2 makes the report return no rows, rather
                    // than no filter.
                    authWhereSql.Append(" AND 1=2");
                }
            }
            #endregion
            // Every fragment begins with AND, so WHERE 1=1 gives it something to join onto; an
            // empty builder yields an empty string and no WHERE at all.
            string saleSqlWhere = saleWhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", saleWhereSql.ToString()) : "";
            string purSqlWhere = purWhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", purWhereSql.ToString()) : "";
            string authSqlWhere = authWhereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", authWhereSql.ToString()) : "";
            string buildSqlWhere = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            // Arguments follow placeholder order, so whereSql fills {2} and authWhereSql fills
            // {3}, even though they were built the other way round.
            string querySql = string.Format(fargmentSql, saleSqlWhere, purSqlWhere, buildSqlWhere, authSqlWhere);
            return querySql;
        }

        /// <summary>
        /// Looks up open branches whose number contains id, narrowed by the caller's scope and
        /// trade-type lists; a blank id returns null instead of an empty list.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null; //输入条件为空直接返回
            }
            // The query is only composed here; nothing is read until ToList at the end.
            var qb = Repository.t_bd_branch_info.Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            // In area mode the branch class must equal areaNo exactly, whereas QueryBranches
            // matches it as a prefix.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                qb = qb.Where(b => b.branch_clsno == areaNo.Trim());
                // Branch numbers with trade_type 1 are loaded into a list first, so the Contains
                // checks below compare against those codes.
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    // Type 1 keeps branches with header 0000 that are not trade_type 1 and whose
                    // first four characters are not a trade_type 1 branch; type 0 keeps header
                    // 0000 branches or any under a trade_type 1 prefix; any other value adds no
                    // filter.
                    case "1":
                        qb = qb.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        qb = qb.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                //没有查询总部功能权限-查询自己和子店
                if (branchNo.Trim() != "0000")
                {
                    // For a login branch other than 0000, login trade type 1 widens the scope to
                    // its own prefix, branches it heads, and trade_type 0 or 2; any other type
                    // sees only its own prefix.
                    if (loginTradeType == "1")
                    {
                        // 连锁总部
                        qb = qb.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim() ||
                                           b.branch_header == branchNo.Trim() ||
                                           b.trade_type == "0" || b.trade_type == "2");
                    }
                    else
                    {
                        //单体总部
                        qb = qb.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                    }
                }
                //查询当前操作员所在门店所有下级门店范围
                else if (currentOperId != "1001")
                {
                    // Login 0000 with any operator but 1001 uses the same chain-store split as
                    // area mode; operator 1001 at 0000 gets no scope filter.
                    var chainStoreBranches = Repository.t_bd_branch_info
                    .Where(e => e.trade_type == "1")
                    .Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        case "1":
                            qb = qb.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        case "0":
                            qb = qb.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                    }
                }
            }


            if (!string.IsNullOrEmpty(tradeType))
            {
                // The list is pipe-separated, e.g. "1|5" keeps trade_type 1 or 5.
                var arr = tradeType.Split('|').ToList();
                qb = qb.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                qb = qb.Where(s => !arr.Contains(s.trade_type));//不询直营门店的下级中心店
            }
            // Contains tests the raw string, so any tradeType holding the character 5 takes this
            // path; it joins back on branch_no, drops rows whose joined branch has trade_type 6 or
            // 8, and orders by branch number.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                //需求：连锁门店不查中心店
                //需要除去子门店中心店的连锁门店
                var qry = qb.Join(Repository.t_bd_branch_info, b => b.branch_no, b1 => b1.branch_no,
                    (b, b1) => new
                    {
                        b,
                        b1
                    }).Where(e => e.b1.trade_type != "8" && e.b1.trade_type != "6")
                    .OrderBy(e => e.b.branch_no).Select(e => e.b);
                qb = qry;
            }
            // The group join with DefaultIfEmpty keeps branches that have no apply branch; only
            // rows with a non-empty apply_branch_no are join candidates.
            var qry2 = from p in qb
                       join left1 in Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null) on p.apply_branch_no equals left1.branch_no into temp1
                       from t in temp1.DefaultIfEmpty()
                       select new BranchDTO
                       {
                           id = p.branch_no,
                           name = p.branch_name,
                           man = p.branch_man,
                           tel = p.branch_tel,
                           apply_branch_no = t.branch_no,
                           apply_branch_name = t.branch_name
                       };
            return qry2.ToList();
        }

        /// <summary>
        /// Same scope rules as QueryBranchById, plus text and class filters and optional paging;
        /// total is 1 unless both paging values are given.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            total = 1; //默认
            var qb = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            // Matches the trimmed text anywhere in the branch number or name.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                qb = qb.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            // Branch class filter is a prefix match, e.g. 01 matches 0102.
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                qb = qb.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Compares the start of branch_clsno with areaNo's length, e.g. areaNo 01 keeps
                // class 0105 but not 0201.
                qb = qb.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());

                //连锁门店及下属机构总部机构和中心机构【总部机构和中心机构】
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                switch (chainStoreType)
                {
                    case "1":
                        qb = qb.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        qb = qb.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else
            {
                //没有查询总部功能权限-查询自己和子店
                if (loginBranchNo.Trim() != "0000")
                {
                    if (loginTradeType == "1")
                    {
                        // 连锁总部
                        qb = qb.Where(b => b.branch_no.Substring(0, 4) == loginBranchNo.Trim() ||
                                           b.branch_header == loginBranchNo.Trim() ||
                                           b.trade_type == "0" || b.trade_type == "2");
                    }
                    else
                    {
                        //单体总部
                        qb = qb.Where(b => b.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }
                }
                //查询当前操作员所在门店所有下级门店范围
                else if (currentOperId != "1001")
                {
                    var chainStoreBranches = Repository.t_bd_branch_info
                    .Where(e => e.trade_type == "1")
                    .Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        case "1":
                            qb = qb.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                        case "0":
                            qb = qb.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                    }
                }
            }

            //限制指定门店类型
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {

                // Pipe-separated trade types; only branches whose trade_type is listed stay.
                var arr = contrainTradeTypes.Split('|').ToList();
                qb = qb.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                // Branches whose trade_type is in this pipe-separated list are dropped after the
                // join on the trimmed branch number.
                var arr = filterTradeTypes.Split('|').ToList();
                var tqb = Repository.t_bd_branch_info.Where(t => ((!contrainTradeTypes.Contains("5")) && t.branch_no.Trim().Length == 4) || true);
                qb = qb.Join(tqb, q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1).Where(s => !arr.Contains(s.trade_type));//不询直营门店的下级中心店
            }
            var qry = from p in qb
                      join left1 in Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null) on p.apply_branch_no equals left1.branch_no into temp1
                      from t in temp1.DefaultIfEmpty()
                      select new BranchDTO
                      {
                          id = p.branch_no,
                          name = p.branch_name,
                          man = p.branch_man,
                          tel = p.branch_tel,
                          apply_branch_no = t.branch_no,
                          apply_branch_name = t.branch_name
                      };

            // Total is counted before Skip and Take, so it is the full match count; pageIndex is
            // 1-based, e.g. page 3 of size 20 skips 40 rows, and ordering by id happens only when
            // paging.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = qry.Count();
                qry = qry.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return qry.ToList();
        }
    }
}
