using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Rtm
{ 
	/// <summary>
	/// Sums daily sales per brand and six-character product class, limited to the stores, brands or
	/// classes the operator may see.
	/// </summary>
	public class RptBrandSaleAnalysisBrandClassSAppService : BaseGroupReportAppService<RptBrandSaleAnalysisBrandClassSDTO> 
    {         
		/// <summary>
		/// Builds the report SQL. Filters are added only for non-empty conditions.
		/// </summary>
		protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} placeholder receives the WHERE clause through string.Format, so this text
            // must contain no other braces. sum_qty counts gifts but sum_amt leaves out gift
            // amounts. For example, sale 10, ret 2, giv 1 gives sum_qty 9, and sale_amt 100 with
            // ret_amt 20 gives sum_amt 80.
            string strSql = @"
                select         cls.item_brand,
                               cls.item_brandname,
                               cls.item_clsno,
                               cls.item_clsname,
	                           cls.sale_qty,
	                           cls.sale_amt,
	                           cls.ret_qty,
	                           cls.ret_amt,
                               cls.giv_qty,
	                           cls.giv_amt,             
                               cls.pre_amt,                  
                               (cls.sale_qty - cls.ret_qty + cls.giv_qty) as sum_qty,                               
	                           (cls.sale_amt - cls.ret_amt ) as sum_amt                                                        
                        FROM
                        ( SELECT                                                          
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,                                
                               t_bd_item_cls.item_clsno,
	                           t_bd_item_cls.item_clsname,
	                           isnull(sum(t_rm_daysum.sale_qty),0) as sale_qty,
	                           isnull(sum(t_rm_daysum.sale_amt),0) as sale_amt,                            
	                           isnull(sum(t_rm_daysum.ret_qty),0) as ret_qty,   
	                           isnull(sum(t_rm_daysum.ret_amt),0) as ret_amt,                           
	                           isnull(sum(t_rm_daysum.giv_qty),0) as giv_qty,
                               isnull(sum(t_rm_daysum.giv_amt),0) as giv_amt,
                               isnull(sum(t_rm_daysum.dct_amount),0) as pre_amt                                           
                          FROM t_rm_daysum 
                            left join t_bd_item_info on t_bd_item_info.item_no = t_rm_daysum.item_no
                            left join t_bd_item_cls on t_bd_item_cls.item_clsno=left(t_bd_item_info.item_clsno,6)
                            left join t_bd_item_brand on t_bd_item_brand.item_brand = t_bd_item_info.item_brand         
                            left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_daysum.branch_no                                             
                            {0}
                               GROUP BY 
                               t_bd_item_brand.item_brand,
                               t_bd_item_brand.item_brandname,
                               t_bd_item_cls.item_clsno,
                               t_bd_item_cls.item_clsname                                  
                        ) cls";

            StringBuilder strAppendWhere = new StringBuilder();
            // This filter is always appended, so the WHERE clause is never empty. A sale whose
            // item has no class matching the first six characters of its class number gets a null
            // item_clsno, and Len(null)>=6 is not true, so that row is dropped even though the
            // join is a left join.
            strAppendWhere.Append(" and Len(t_bd_item_cls.item_clsno)>=6 ");

            // Each filter here must use the same key and the same non-empty test as in GetParams.
            // If they differ, the SQL names a parameter that is never added, or a parameter is
            // added that the SQL never uses.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND t_rm_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND t_rm_daysum.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND t_rm_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // GetParams reads this setting too. The two reads must agree: "1" means an exact
                // brand match with no wildcard; any other value means a prefix LIKE with "%"
                // added.
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_6bit == "1")
                {
                    strAppendWhere.Append(" AND t_bd_item_info.item_brand = @item_brand");
                }
                else
                {
                    strAppendWhere.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
                }                
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND t_bd_branch_info.branch_clsno LIKE @branch_clsno");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND  (t_bd_item_info.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                strAppendWhere.Append(" AND  (t_bd_item_info.season_no = @season_id)");
            }
            // From here on, store scope is checked on the first four characters of the store
            // number. The grant text is put into the SQL exactly as returned, so it must already
            // be valid SQL for the spot it goes into. Whenever the grant text is empty, "1=2"
            // makes the report return no rows.
            string grantBranchSql = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchSql))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchSql + " or (trade_type = '1' and branch_no =" + grantBranchSql + ") )");
                        }
                        else
                        {
                            strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4)=" + grantBranchSql);
                        }
                    }
                    else
                    {
                        strAppendWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranchSql))
                    {
                        strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4) IN(" + grantBranchSql + ")");
                        strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        strAppendWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranchSql))
                    {
                        // In this branch the grant text is only tested for being empty; its
                        // content is not used.
                        strAppendWhere.Append(" AND left(t_rm_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        strAppendWhere.Append(" AND 1=2");
                    }
                }
            }

            DataRightType dataRightType;
            string grantData;
            bool isPriceAuth = UsePriceDataAuthorization();
            bool hasDataRight = CheckDataGrant(currentOperId, out dataRightType, out grantData);
            // Brand or class limits apply only when price data authorization is on. When it is on
            // but the operator has no data right, no rows are returned.
            if (isPriceAuth)
            {
                if (hasDataRight)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            strAppendWhere.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", grantData);
                        }
                        else
                        {
                            // grantData is matched against the first one or two characters of the
                            // brand, so a granted code of either length covers all brands that
                            // start with it.
                            strAppendWhere.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", grantData);
                        }
                    }
                    else if (dataRightType == DataRightType.ItemClass)
                    {
                        // Class rights use the same one- or two-character prefix match on the
                        // item's class number.
                        strAppendWhere.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", grantData);
                    }
                }
                else
                {
                    strAppendWhere.Append(" AND 1=2");
                }
            }
            // The "1=1" lets every appended fragment begin with AND. Because of the class filter
            // above, the empty-string branch is never taken.
            string whereSql = strAppendWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", strAppendWhere.ToString()) : "";

            string resultSql = string.Format(strSql, whereSql);
           
            return resultSql;
        }

        /// <summary>
        /// The column names must match the outer select's aliases.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt,
                     SUM(ret_qty) AS ret_qty,SUM(ret_amt) AS ret_amt,
                     SUM(giv_qty) AS giv_qty,SUM(giv_amt) AS giv_amt,
                     SUM(pre_amt) AS pre_amt,SUM(sum_qty) AS sum_qty,SUM(sum_amt) AS sum_amt";
        }

        /// <summary>
        /// Keys must match the DTO property names and the outer select's aliases.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            return new Dictionary<string, SumExpression>
            {
               {"sale_qty",new SumExpression("SUM(sale_qty)")},
               {"sale_amt",new SumExpression("SUM(sale_amt)")},
               {"ret_qty",new SumExpression("SUM(ret_qty)")},
               {"ret_amt",new SumExpression("SUM(ret_amt)")},
               {"giv_qty",new SumExpression("SUM(giv_qty)")},
               {"giv_amt",new SumExpression("SUM(giv_amt)")},
               {"pre_amt",new SumExpression("SUM(pre_amt)")},
               {"sum_qty",new SumExpression("SUM(sum_qty)")},
               {"sum_amt",new SumExpression("SUM(sum_amt)")}
            };
        }

        /// <summary>
        /// Grouping is by brand only, although each row also carries a class.
        /// </summary>
        protected override List<string> GetGroupByFields()
        {
            return new List<string> { "item_brand"};
        }

        protected override List<string> GetOrderByFields()
        {
            var orderFields = new List<string>
            {
            };
            return orderFields;
        }

        /// <summary>
        /// Builds the parameters that match the filters added in GetSqlString.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the value parses to null, the lower bound falls back to this early date, so
                // the date filter stays in the SQL but does not narrow it.
                DateTime bd = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    bd = beginDate.Value;
                }
                parms.Add(new SqlParameter("@beginDate", bd));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // If the value parses to null, the upper bound falls back to this far-future date.
                DateTime ed = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // If the end date is today or later and a time is given, that time is the
                    // upper bound. Otherwise the end date's midnight is moved to 23:59:59 of the
                    // same day, so that whole day is included.
                    if (DateTime.Compare(endDate.Value,DateTime.Now.Date) >= 0 && time != null)
                    {
                        ed = time.Value;
                    }
                    else
                    {
                        var modifiedDate = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                        ed = modifiedDate;
                    }
                }
                parms.Add(new SqlParameter("@endDate", ed));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing "%" turns these LIKE filters into prefix matches.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (brand_one_level_6bit == "1")
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }                
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is compared exactly, so no wildcard is added here, unlike year_no.
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return parms;
        }

        protected override string GetDefaultSort()
        {
            return "item_brand";
        }
	}

	/// <summary>
	/// Property names must equal the SQL column aliases so that rows map to this type.
	/// </summary>
	public class RptBrandSaleAnalysisBrandClassSDTO : BaseReportDTO	
	{	 
		public string item_brand { get; set; }
		public string item_brandname { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>	
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>	
        public string item_clsname { get; set; }
      
		public decimal? sale_qty { get; set; }
		public decimal? sale_amt { get; set; }
		public decimal? ret_qty { get; set; }
		public decimal? ret_amt { get; set; }
		public decimal? giv_qty { get; set; }
		public decimal? giv_amt { get; set; }
		public decimal? pre_amt { get; set; }
		public decimal? sum_qty { get; set; }
		public decimal? sum_amt { get; set; }
	}	
}
