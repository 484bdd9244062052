/*
 * Builds the T-SQL text for a commission summary per branch and salesperson from sale flow rows,
 * counting returns negatively. It also declares the DTO whose properties carry the query's
 * columns. Conditions on the flow rows fill the first WHERE placeholder. Item, branch-grant and
 * data-right conditions, which need the joined item and branch tables, fill the second.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
	public partial class RptSalemanCommissionsItemSumAppService : BaseReportAppService<RptSalemanCommissionsItemSumDTO>
	{
		/// <summary>
		/// Only two placeholders exist here. The branch and data-right filters sit in the WHERE
		/// after the joins and before GROUP BY.
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
		{
			// sell_way 'B' sets db_flag to -1. A positive sale_rate overrides item_rate and forces
			// type '0'. dpfm_amt multiplies sale_money for type '0', else sale_qnty, by rate and
			// flag, so sale_money 200 at 0.02 gives 4, or -4 for a 'B' row. Only branches with
			// trade_type '0', '3' or '8' are kept, matched on the first four characters. A
			// salesperson missing from t_rm_saleman gets a fixed default name.
			string baseSql = @"
SELECT  b.branch_no ,
        b.branch_name ,
        a.sale_man ,
        sale_name = ISNULL(sm.sale_name, '默认营业员') ,
        SUM(a.sale_qnty * a.db_flag) AS sale_qty ,
        SUM(a.sale_money * a.db_flag) AS sale_money ,
        CONVERT(NUMERIC(16, 4), SUM(( CASE a.dpfm_type WHEN '0' THEN a.sale_money ELSE a.sale_qnty END ) * a.sale_rate * a.db_flag)) AS dpfm_amt
FROM    ( SELECT    branch_no ,
                    item_no ,
                    sale_man ,
                    ( CASE sell_way WHEN 'B' THEN -1 ELSE 1 END ) AS db_flag ,
                    sale_qnty,
                    sale_money ,
                    ( CASE WHEN sale_rate > 0 THEN sale_rate ELSE item_rate END ) AS sale_rate ,
                    ( CASE WHEN sale_rate > 0 THEN '0' ELSE dpfm_type END ) AS dpfm_type
          FROM      t_rm_saleflow
          {0}
        ) a
        INNER JOIN t_bd_branch_info b ON b.trade_type IN ( '0', '3', '8' ) AND SUBSTRING(a.branch_no,1,4)= b.branch_no                                         
        INNER JOIN t_bd_item_info c ON a.item_no = c.item_no                                       
        LEFT JOIN t_bd_item_cls d ON d.item_clsno = c.item_clsno
        LEFT JOIN t_bd_item_brand e ON e.item_brand = c.item_brand
        LEFT JOIN t_rm_saleman sm ON sm.sale_id=a.sale_man
        {1}
GROUP BY b.branch_no ,
        b.branch_name ,
        a.sale_man,
        sm.sale_name";

			StringBuilder appendWhere = new StringBuilder();
			// This clause is always added, so {0} always receives a WHERE and only sell_way 'A'
			// and 'B' rows are summed.
			appendWhere.Append(" AND ( sell_way = 'A' or sell_way = 'B')");

			if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND oper_date >= @beginDate ");
			}
			if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND oper_date <= @endDate ");
			}
			if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND branch_no LIKE @branch_no");
			}
			if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
			{
				appendWhere.Append(" AND sale_man LIKE @sale_man");
			}

			// These filters reference c and a, so they belong in {1}, after the joins.
			StringBuilder appendWhere2 = new StringBuilder();
			if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
			{
				appendWhere2.Append(" AND c.item_clsno LIKE @item_clsno");
			}
			if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
			{
				appendWhere2.Append(" AND c.item_brand LIKE @item_brand");
			}
			string grantStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
			// Operator "1001" is unrestricted. Other operators at a branch other than "0000", or
			// logging in by area, are limited to branches in grantStr, which is pasted into
			// IN(...) as is. An empty grantStr returns no rows, and a "0000" login without area
			// login gets no branch filter.
			if (currentOperId != "1001")
			{
				if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
				{
					if (!string.IsNullOrEmpty(grantStr))
					{
						appendWhere2.Append(" AND left(a.branch_no,4) IN(" + grantStr + ")");
					}
					else
					{
						appendWhere2.Append(" AND 1=2");
					}
				}
			}



			DataRightType grantData;
			string grantRes;
			// Data rights apply to the item row c. A failed CheckDataGrant blocks all rows. With
			// brand_one_level_6bit other than "1", only the first one or two brand characters must
			// appear in grantRes.
			if (UsePriceDataAuthorization())
			{
				if (CheckDataGrant(currentOperId, out grantData, out grantRes))
				{

					if (grantData == DataRightType.Brand)
					{
						string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

						if (brand_one_level_6bit == "1")
						{
							appendWhere2.AppendFormat(" AND (c.item_brand IN({0})) ", grantRes);
						}
						else
						{
							appendWhere2.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", grantRes);
						}
					}
					else if (grantData == DataRightType.BranchRight)
					{
						appendWhere2.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", grantRes);
					}
				}
				else
				{
					appendWhere2.Append(" AND 1=2");
				}
			}



			string finalWhere = appendWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", appendWhere.ToString()) : "";
			string finalWhere2 = appendWhere2.Length > 0 ? string.Format(" WHERE 1=1 {0}", appendWhere2.ToString()) : "";

			string finalSql = string.Format(baseSql, finalWhere, finalWhere2);

			return finalSql;
		}

	}

	public partial class RptSalemanCommissionsItemSumDTO : BaseReportDTO
	{

		/// <summary>
		/// 网点名称
		/// </summary>
		public string branch_name { get; set; }

		/// <summary>
		/// 营业员
		/// </summary>
		public string sale_man { get; set; }

		/// <summary>
		/// 营业员
		/// </summary>
		public string sale_name { get; set; }

		/// <summary>
		/// 销售总量
		/// </summary>
		public decimal? sale_qty { get; set; }

		/// <summary>
		/// 销售总金额
		/// </summary>
		public decimal? sale_money { get; set; }

		/// <summary>
		/// 提成总额
		/// </summary>
		public decimal? dpfm_amt { get; set; }
	}
}
