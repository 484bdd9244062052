/*
 * Builds a stock in/out flow report for items. GetSqlString fills a SQL template that joins stock
 * flow rows with item, branch and lookup tables. Its WHERE text comes from the request conditions,
 * the operator's branch scope and the item data grants. Query wraps that text in CTEs that number,
 * filter and page the rows, binds the @-named values from GetParams, and reads the result into
 * RptStockInOutDTO objects inside a read-uncommitted transaction. The grouping and sort overrides
 * give the base report class item_no as its group field and item_no,flow_id as its default order.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Data.SqlClient;

#endregion

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptStockInOutAppService : BaseGroupReportAppService<RptStockInOutDTO>
    {

        #region 实现父类抽象方法

        /// <summary>
        /// 获取用于从数据库中检索相应数据集的sql语句
        /// </summary>
        /// <param name="conditions">查询条件集合,对查询条件进行扩展请把自定义条件放入此集合中</param>
        /// <param name="currentOperId">当前操作员Id</param>
        /// <param name="currentBranchNo">当前操作员所属机构</param>
        /// <param name="currentBranchTradeType">当前操作员所属机构类型</param>
        /// <param name="isAreaLogin">是否区域公司登录</param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
                                               string currentBranchNo, string currentBranchTradeType,
                                               bool isAreaLogin, string currentAreaNo)
        {
            // Both are filled only by CheckDataGrant below, and are read only when price data
            // authorization is on and a grant record exists.
            DataRightType dataRight;
            string dataGrant;

            #region 非总部不需要显示供应商

            // isShow chooses what the sup_name column holds: the real supplier name or the masked
            // literal. It is true for branch "0000" or when GetIsSupVisible returns "1"; for
            // "0000" the service is not asked.
            bool isShow = false;
            BranchService branchSrvice = new BranchService();
            if (currentBranchNo == "0000" || branchSrvice.GetIsSupVisible(currentBranchNo) == "1")
            {
                isShow = true;
            }

            #endregion

            #region 基本 SQL 语句

            // string.Format later puts the WHERE text in {0} and the supplier name expression in
            // {1}, so any literal brace added here would have to be doubled. balance_qnty is
            // pre_qnty plus inbound real_qty minus outbound, e.g. 10 with '+' 3 gives 13 and with
            // '-' 3 gives 7. For combine_sta 'A' or '1' the main item columns come from sheet_item
            // (cmb), and the component columns come from the flow item when it differs. For '4'
            // these are swapped. For combine_sta values that are not listed the CASEs yield NULL.
            // in_amt is negative for outbound rows, e.g. 3 at 2.5 gives -7.5.
            string sqlString = @"
            SELECT  b.branch_no ,
                    c.branch_name ,
                    b.flow_id,a.item_picture,
                    b.trans_no AS trans_no ,
        b.pre_qnty+ISNULL(( CASE b.db_no WHEN '+' THEN b.real_qty END ), 0)-ISNULL(( CASE b.db_no WHEN '-' THEN b.real_qty END ), 0) as balance_qnty,
                    case when b.trans_no = 'PT'
                    then
                       CASE b.db_no 
                              WHEN '-' then 'POS销售 - 销售' 
                              WHEN '+' then 'POS销售 - 退货'
                       end
                    else
                    dbo.fn_get_sheet_name(b.trans_no, b.memo)  
                    end AS trans_name,

                    --b.item_no ,
                    --a.item_subno ,
                    --a.item_name ,

                     --主商品
                    case isnull(b.combine_sta,'')
                    when 'A' then b.sheet_item
                    when '1' then b.sheet_item
                    when '4' then b.item_no
                    when '0' then b.item_no
                    when '2' then b.item_no
                    when '3' then b.item_no
                    when '' then b.item_no
                    end as item_no,

                   case isnull(b.combine_sta,'')
                    when 'A' then cmb.item_subno
                    when '1' then cmb.item_subno
                    when '4' then a.item_subno
                    when '0' then a.item_subno
                    when '2' then a.item_subno
                    when '3' then a.item_subno
                    when '' then a.item_subno
                    end as item_subno,
        
                    case isnull(b.combine_sta,'')
                    when 'A' then cmb.item_name
                    when '1' then cmb.item_name
                    when '4' then a.item_name
                    when '0' then a.item_name
                    when '2' then a.item_name
                    when '3' then a.item_name
                    when '' then a.item_name
                    end as item_name,
        
                    -- 成分商品
                    case isnull(b.combine_sta,'')
                    when 'A' then ( case when b.item_no <> b.sheet_item then b.item_no else '' end )
                    when '1' then ( case when b.item_no <> b.sheet_item then b.item_no else '' end )
                    when '4' then ( case when b.item_no <> b.sheet_item then  b.sheet_item else '' end)
                    when '' then ''
                    end as c_item_no,
        
                    case isnull(b.combine_sta,'')
                    when 'A' then ( case when b.item_no <> b.sheet_item then a.item_subno else '' end )
                    when '1' then ( case when b.item_no <> b.sheet_item then a.item_subno else '' end )
                    when '4' then ( case when b.item_no <> b.sheet_item then cmb.item_subno else '' end)
                    when '' then ''
                    end as c_item_subno,
        
                    case isnull(b.combine_sta,'')
                    when 'A' then ( case when b.item_no <> b.sheet_item then a.item_name else '' end )
                    when '1' then ( case when b.item_no <> b.sheet_item then a.item_name else '' end )
                    when '4' then ( case when b.item_no <> b.sheet_item then cmb.item_name else '' end)
                    when '' then ''
                    end as c_item_name,

                    b.oper_date ,
                    b.db_no ,
                    b.voucher_no AS sheet_no ,
                    ISNULL(( CASE b.db_no WHEN '+' THEN b.real_qty END ), 0) AS in_qty ,
                    ISNULL(( CASE b.db_no WHEN '-' THEN b.real_qty END ), 0) AS out_qty ,     
                    case b.db_no when '+' then isnull(b.real_qty,0) + isnull(pre_qnty,0) else -isnull(b.real_qty,0) + isnull(pre_qnty,0) end rest_qty, --剩余数量 如果是进库，剩余数量就是进库的数量，如果是出库，剩余就是出库的数量         

                    b.price AS in_price ,
                    /*
                    ( CASE b.trans_no WHEN 'PT' 
                      THEN (case when isnull(b.combine_sta,'') = 'A'  then ISNULL(b.inPrice,  dbo.fn_get_item_price(a.item_no,'price',b.branch_no,'5')) else ISNULL(b.inPrice, b.price) end)
                      ELSE b.price END ) AS in_price ,*/

                    ( CASE b.db_no
                        WHEN '+' THEN b.real_qty
                        ELSE -b.real_qty
                      END ) * b.price AS in_amt ,
                    b.sale_price ,
                    a.item_size ,        
                    a.unit_no ,
                    a.main_supcust AS supcust_no ,
                    sup_name={1} ,
                    a.item_clsno ,
                    cls.item_clsname AS item_clsname ,
                    a.item_brand ,
                    br.item_brandname AS item_brandname ,       
                    b.produce_date AS produce_date,
                    b.valid_date AS valid_date,
                    b.memo,
        (select code_name from t_bd_base_code where type_no = 'S1' and code_id=a.pro_code1) as pro_code1,
        (select code_name from t_bd_base_code where type_no = 'S2' and code_id=a.pro_code2) as pro_code2,
        (select code_name from t_bd_base_code where type_no = 'S3' and code_id=a.pro_code3) as pro_code3,
        (select code_name from t_bd_base_code where type_no = 'S4' and code_id=a.pro_code4) as pro_code4,
        (select code_name from t_bd_base_code where type_no = 'S5' and code_id=a.pro_code5) as pro_code5,
        (select code_name from t_bd_base_code where type_no = 'S6' and code_id=a.pro_code6) as pro_code6, 
                    b.item_barcode,clr.color_name,sz.size_name,ss.season_name,a.year_no
            FROM    t_bd_item_info a 
                    INNER JOIN t_im_flow b  with(nolock) ON b.item_no=a.item_no 
                    INNER JOIN t_bd_branch_info c ON b.branch_no=c.branch_no
                    LEFT JOIN t_im_sheet_barcode_qty bq ON bq.item_no=b.item_no AND bq.sheet_no=b.voucher_no and bq.item_barcode=b.item_barcode
					LEFT JOIN t_bd_item_barcode tb ON tb.item_no=b.item_no AND tb.item_barcode=b.item_barcode
                    LEFT JOIN t_bd_item_cls cls ON cls.item_clsno=a.item_clsno
                    LEFT JOIN t_bd_item_brand br ON br.item_brand=a.item_brand
                    LEFT JOIN t_bd_supcust_info s ON s.supcust_no=a.main_supcust AND s.supcust_flag='S' 
                    Left join t_bd_item_info cmb on  cmb.item_no = b.sheet_item 
					LEFT JOIN t_bd_color_code clr ON clr.color_id= tb.color_id
					LEFT JOIN t_bd_size_code sz ON sz.size_id=tb.size_id
					LEFT JOIN t_bd_season_code ss ON ss.season_id=a.season_no
                    left join (select branch_no,item_no, item_barcode,max(place_no) AS place_no FROM t_im_stock_target GROUP BY branch_no,item_no, item_barcode) as place on b.branch_no = place.branch_no and b.item_no = place.item_no and b.item_barcode = place.item_barcode --只取其中一条
            {0}";

            #endregion

            #region 构造查询条件

            // Every appended condition starts with " AND", because the WHERE is built as "WHERE
            // 1=1" followed by this text; the item_stock filter is always added first.
            StringBuilder sqlCondition = new StringBuilder();
            sqlCondition.Append(" AND a.item_stock = '1'");
            // Each optional filter is added only when its key is present and its trimmed text is
            // non-empty; the @-names used here must match the parameters GetParams creates in
            // Query.
            if (conditions.ContainsKey("beginDate") &&
                !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") &&
                !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_choice") && !string.IsNullOrEmpty(conditions["item_choice"].ToObject<string>().Trim()))
            {
                // "2" keeps only inbound ('+') rows and "3" only outbound ('-') rows; any other
                // value adds no filter, so both directions are listed.
                switch (conditions["item_choice"].ToObject<string>().Trim())
                {
                    case "2":
                        sqlCondition.Append(" AND b.db_no='+' ");
                        break;
                    case "3":
                        sqlCondition.Append(" AND b.db_no='-' ");
                        break;
                }
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same @item_no value is tested against both the flow item and sheet_item, so
                // a search by a combined item's code also returns the flow rows of its components.
                sqlCondition.Append(" AND (b.item_no LIKE @item_no or b.sheet_item LIKE @item_no )");
            }
            if (conditions.ContainsKey("item_clsno") &&
                !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND a.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") &&
                !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND a.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("supcust_no") &&
                !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND a.main_supcust LIKE @supcust_no");
            }
            if (conditions.ContainsKey("sheet_no") &&
                !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.voucher_no LIKE @sheet_no");
            }
            if (conditions.ContainsKey("trans_no") &&
                !string.IsNullOrEmpty(conditions["trans_no"].ToObject<string>().Trim()))
            {
                // Flow rows whose memo is one of the two gift-exchange texts are compared as trans
                // type 'LP', whatever their stored trans_no; all other rows compare their own
                // trans_no.
                sqlCondition.Append(" AND (case when (b.memo='会员兑换礼品' or b.memo='前台会员兑换礼品') then 'LP' else b.trans_no end)=@trans_no");
            }
            if (conditions.ContainsKey("branch_clsno") &&
                !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND c.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("place_no") &&
                !string.IsNullOrEmpty(conditions["place_no"].ToObject<string>().Trim()))
            {
                // place comes from the derived table that keeps max(place_no) per branch, item and
                // barcode, so the join adds at most one location per flow row; rows without a
                // stock target have NULL place_no and are dropped by this filter.
                sqlCondition.Append(" AND place.place_no like @place_no");
            }
            if (conditions.ContainsKey("memo") &&
                !string.IsNullOrEmpty(conditions["memo"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND b.memo LIKE @memo");
            }
            if (conditions.ContainsKey("item_barcode") &&
                !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND  (b.item_barcode like @item_barcode)");
            }
            if (conditions.ContainsKey("year_no") &&
                !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" AND  (a.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") &&
                !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is matched with equality, unlike the LIKE comparisons used by most of the
                // other filters.
                sqlCondition.Append(" AND  (a.season_no = @season_id)");
            }
            // _BranchNos is spliced verbatim into an IN(...) list in the area-login case below, so
            // its text must already be valid SQL list content; it is computed even when that case
            // is not taken.
            var _BranchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubling single quotes lets the branch number sit inside the quoted literals below,
            // e.g. O'X becomes O''X; a null branch number becomes empty text.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            // Operator "1001" gets no branch restriction; every other operator gets the first
            // matching scope: area login, branch "0000", a branch header, or a single branch.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Flow rows are matched by the first four characters of their branch number
                    // against the granted list; the joined branch must also have branch_header
                    // '0000' and trade_type other than '1'.
                    sqlCondition.Append(" AND left(b.branch_no,4) IN(" + _BranchNos +") and c.branch_header='0000' and c.trade_type!='1' ");
                }
                else if (currentBranchNo == "0000")
                {
                    // For branch "0000" no branch-code list is used, only the branch_header and
                    // trade_type tests on the joined branch.
                    sqlCondition.Append("  and c.branch_header='0000' and c.trade_type!='1'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // The subquery collects the branches headed by the current branch, plus the
                    // current branch itself when its trade_type is '1'; flow rows match on the
                    // first four characters of their branch number.
                    sqlCondition.Append(" and left(b.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                }
                else
                {
                    // Only flow rows whose branch number starts with the current code are kept,
                    // e.g. "0012" matches both "0012" and "001201".
                    sqlCondition.Append(" and left(b.branch_no,4) = '" + safeBranchNo + "' ");
                }
            }
            // Item data rights apply only when UsePriceDataAuthorization is on. An operator with
            // no grant record then gets " AND 1=2", which returns no rows, and a grant of a type
            // other than Brand or Class adds no condition. CheckDataGrant runs whether or not the
            // switch is on.
            bool usePriceDataAuth = UsePriceDataAuthorization();
            bool isExist = CheckDataGrant(currentOperId, out dataRight, out dataGrant);
            if (usePriceDataAuth)
            {
                if (isExist)
                {
                    if (dataRight == DataRightType.Brand)
                    {
                        #region 商品品牌权限，此处分品牌分类品牌依赖于商品资料同名的属性


                        // The system value brand_one_level_6bit (default "0") selects the brand
                        // match. With "1" the full brand code must be in the grant list. Otherwise
                        // its first one or two characters are compared, so brand "AB123" matches a
                        // grant of "AB" or "A". dataGrant is inserted as raw SQL list text.
                        string brand = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand == "1")
                        {
                            sqlCondition.AppendFormat(" AND (a.item_brand IN({0})) ",
                                                      dataGrant);
                        }
                        else
                        {
                            sqlCondition.AppendFormat(" AND (left(a.item_brand,2) IN({0}) OR  left(a.item_brand,1) IN({0})) ",
                                                      dataGrant);
                        }
                        #endregion
                    }
                    else if (dataRight == DataRightType.Class)
                    {
                        //品类权限
                        sqlCondition.AppendFormat(" AND (left(a.item_clsno,2) IN({0}) OR left(a.item_clsno,1) IN({0})) ",
                                                  dataGrant);
                    }
                }
                else
                {
                    //没有权限，则查询不到任何数据
                    sqlCondition.Append(" AND 1=2");
                }
            }
            #endregion

            // Because the item_stock filter is always present, this yields " WHERE 1=1 AND ..." in
            // every case.
            string sqlWhere = sqlCondition.Length > 0 ? string.Format(" WHERE 1=1 {0}", sqlCondition) : "";

            // When isShow is false the constant '****' replaces s.sup_name, so the column stays in
            // the result with its value masked.
            return string.Format(sqlString, sqlWhere, isShow ? "s.sup_name" : "'****'");
        }

        /// <summary>
        /// 获取分组条件
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            // item_no is the computed alias from the SELECT. For combine_sta 'A' or '1' it holds
            // sheet_item, not the flow row's own item.
            return new List<string>() { "item_no" };
        }

        /// <summary>
        /// 获取高级分组排序条件，获取分组进行排序条件
        /// </summary>
        protected override List<string> GetOrderByFields()
        {
            // An empty list adds no extra ordering fields for groups.
            return new List<string>();
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows of the same item are ordered by flow_id; Query uses this text whenever the
            // caller's sort is empty or rejected.
            return "item_no,flow_id";
        }

        #endregion

        /// <summary>
        /// 根据条件查询数据库（仅供内部调用）
        /// </summary>
        /// <param name="beginPosition"></param>
        /// <param name="endPosition"></param>
        /// <param name="sort"></param>
        /// <param name="asc"></param>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <param name="time">系統時間</param>
        /// <returns></returns>
        public override List<RptStockInOutDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc,
                                                 Dictionary<string, JToken> conditions, string currentOperId,
                                                 string currentBranchNo, string currentBranchTradeType,
                                                 bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            // GetSqlString returns text only; the values for @beginDate, @item_no and the other
            // names come from GetParams, which also receives time.
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo,
                                      currentBranchTradeType, isAreaLogin, currentAreaNo);

            //根据取得的参数集合，为参数指定运行时的实际值
            List<SqlParameter> param = GetParams(conditions, time);
            string defaultSort = GetDefaultSort();
            string filterParam = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                // After SafeFilter, the filter text is appended as raw SQL to the WHERE of the ret
                // CTE. It can name any output column of det, e.g. balance_qnty.
                filterParam = SafeFilter(conditions["filter"].ToObject<string>());
            }
            // This check runs after GetParams and SafeFilter have already been called.
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string currentSort = defaultSort;
            // A caller sort is accepted only if it contains just word characters, dots, commas and
            // whitespace, e.g. "item_no, oper_date". ASC or DESC is appended whenever sort is
            // non-empty, so a rejected sort still gives its direction to the default order.
            if (!String.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\.,\s]+$"))
            {
                currentSort = sort;
            }
            string sqlString = string.Empty;
            // rn is assigned after the filter, so paging counts only filtered rows; with
            // beginPosition 21 and endPosition 40 the result is rows 21 to 40 of a 1-based order,
            // and a null bound leaves that side open.
            sqlString =
                string.Format(
                    "WITH det AS({0}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {1} {2} ) AS rn, * FROM det WHERE 1=1 {3} ) SELECT * FROM ret WHERE 1=1 {4} {5}",
                    sql, currentSort,
                    (String.IsNullOrEmpty(sort) ? "" : (asc == true ? "ASC" : "DESC")),
                    (!String.IsNullOrEmpty(filterParam)) ? String.Format("AND {0}", filterParam) : string.Empty,
                    (beginPosition != null) ? String.Format(" AND rn >= {0}", beginPosition) : string.Empty,
                    (endPosition != null) ? String.Format(" AND rn <= {0}", endPosition) : string.Empty);

            // Read-uncommitted matches the nolock hint on t_im_flow: the read does not wait on
            // locks and may see uncommitted flow rows. Repository must be a DbContext or the cast
            // throws.
            DbContextTransaction tran = ((DbContext)Repository).Database.BeginTransaction(IsolationLevel.ReadUncommitted);
            try
            {
                // SqlQuery is deferred and maps result columns to RptStockInOutDTO properties by
                // name.
                var result = ((DbContext)Repository).Database.SqlQuery<RptStockInOutDTO>(sqlString, param.ToArray());

                // ToList runs the query inside the transaction, before Commit.
                List<RptStockInOutDTO> dtos = result.ToList();
                tran.Commit();
                return dtos;
            }
            catch (Exception exp)
            {
                // The read is rolled back and the exception is passed on to the caller.
                tran.Rollback();
                throw exp;
            }
            finally
            {
                // Dispose runs after either Commit or Rollback.
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
        }
    }
}
