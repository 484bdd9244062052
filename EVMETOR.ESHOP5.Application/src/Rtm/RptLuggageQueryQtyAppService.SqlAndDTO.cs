/*
 * Builds the SQL Server query text for a store deposit report, with one row per deposit record and
 * item showing the quantity still held. Names come from the branch, operator, item, class, brand
 * and salesperson tables, and production and expiry dates come from barcode stock. GetSqlString
 * turns each non-blank filter value from the caller's JSON conditions into a parameterised clause.
 * It then adds branch-scope and brand- or class-scope clauses from the operator's grants and a
 * system setting, gathering every clause in one StringBuilder that fills the query's single {0}
 * slot. The DTO adds result properties whose names match column aliases in the query.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    ///门店寄存账表服务
    /// </summary>
    public partial class RptLuggageQueryQtyAppService : Core.BaseReportAppService<RptLuggageQueryQtyDTO>
    {

        /// <summary>
        /// Read only in the data-right section, to learn how brand codes are compared; one instance
        /// is created with each service object.
        /// </summary>
        private Domain.Admin.Contract.ISysSettingService sysSetSrv = new Domain.Admin.Implement.SysSettingService();

        /// <summary>
        /// 获取SQL语句
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
               string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The limit_qty column is the quantity still held: sum(limit_qty) minus sum(real_qty),
            // with a null real sum counted as 0. Limit 10 with real 3 gives 7, and limit 10 with
            // no real values gives 10. HAVING drops every group whose remainder is zero or below.
            // The {0} slot sits between the joins and GROUP BY, and string.Format is the only
            // substitution, so any literal brace added to this text must be doubled.
            string sql = "";
            // For produce_date and valid_date, a non-empty barcode makes a subquery read the stock
            // row for the same branch and barcode. Its item is the combined item (a
            // t_bd_item_combsplit parent whose item has combine_sta '4') when one exists, else the
            // record's own item. Without a barcode the joined stock row's date is used instead.
            // Style 121 cut to varchar(10) yields yyyy-mm-dd text.
            sql = @" 
            SELECT  t_rm_tend_luggage_info.flow_no,   
                         t_rm_tend_luggage_info.branch_no, 
                         t_bd_branch_info.branch_name as branch_name,
                         t_rm_tend_luggage_info.item_no,       
                         (sum(limit_qty) - isnull(sum(real_qty), 0) ) as limit_qty,   
                         --(case  t_rm_tend_luggage_info.sell_way  when 'A' then (sum(limit_qty) - isnull(sum(real_qty), 0) )  when 'B' then -(sum(limit_qty) - isnull(sum(real_qty), 0) ) else  (sum(limit_qty) - isnull(sum(real_qty), 0) ) end ) as  limit_qty,     
                         t_rm_tend_luggage_info.oper_id,   
                         t_sys_operator.oper_name as oper_name,
                         t_rm_tend_luggage_info.oper_date, 
                         t_rm_tend_luggage_info.card_no,   
                         dbo.fn_getName_Tel_Show('0',t_rm_tend_luggage_info.cust_name) as cust_name,   
                         dbo.fn_getName_Tel_Show('1',t_rm_tend_luggage_info.cust_tel ) as cust_tel,   
                         t_rm_tend_luggage_info.memo,
                         t_rm_tend_luggage_info.other2,
                         (case  t_rm_tend_luggage_info.sell_way  when 'A' then '寄存'  when 'B' then '提货' else  '完结' end ) as  sell_way, 
                         t_bd_item_info.item_name,  
                         t_bd_item_info.item_subno, 
                         t_bd_item_info.item_clsno,
                         t_bd_item_cls.item_clsname  as item_clsname,
                         t_bd_item_info.item_brand,
                         t_bd_item_brand.item_brandname  as item_brandname,
                         t_bd_item_info.unit_no,
                         t_rm_tend_luggage_info.sale_man,
                         t_rm_saleman.sale_name,
                         t_rm_tend_luggage_info.item_barcode,
                         case when isnull(t_rm_tend_luggage_info.item_barcode,'')<>'' 
						 then 
						 convert(varchar(10),
						 (
						    select top 1 produce_date from t_im_barcode_stock m
							where  t_rm_tend_luggage_info.branch_no=m.branch_no
							and m.item_barcode = t_rm_tend_luggage_info.item_barcode
							and 
							m.item_no = 
						    isnull(
						       (select top 1 c.comb_item_no
								from t_bd_item_combsplit c inner join t_bd_item_info b 
								on c.comb_item_no = b.item_no and b.combine_sta = '4'
								where c.item_no = t_rm_tend_luggage_info.item_no
							    ),t_rm_tend_luggage_info.item_no)
					       ),121)
							
                         else
						   convert(varchar(10),t_im_barcode_stock.produce_date,121)
						 end as produce_date,
						 
						 
						 case when isnull(t_rm_tend_luggage_info.item_barcode,'')<>'' 
						 then 

						  convert(varchar(10),
						 (
						    select top 1 valid_date from t_im_barcode_stock m
							where  t_rm_tend_luggage_info.branch_no=m.branch_no
							and m.item_barcode = t_rm_tend_luggage_info.item_barcode
							and 
							m.item_no = 
						    isnull(
						       (select top 1 c.comb_item_no
								from t_bd_item_combsplit c inner join t_bd_item_info b 
								on c.comb_item_no = b.item_no and b.combine_sta = '4'
								where c.item_no = t_rm_tend_luggage_info.item_no
							    ),t_rm_tend_luggage_info.item_no)
					       ),121)

                         else
						   convert(varchar(10),t_im_barcode_stock.valid_date,121)
						 end as valid_date

            FROM t_rm_tend_luggage_info  
            left join t_bd_item_info  on (t_rm_tend_luggage_info.item_no = t_bd_item_info.item_no)
            left join t_rm_saleman on t_rm_tend_luggage_info.sale_man = t_rm_saleman.sale_id
            left join t_im_barcode_stock on t_rm_tend_luggage_info.item_no=t_im_barcode_stock.item_no and t_rm_tend_luggage_info.branch_no=t_im_barcode_stock.branch_no and t_rm_tend_luggage_info.item_barcode=t_im_barcode_stock.item_barcode
            LEFT JOIN t_bd_branch_info ON t_rm_tend_luggage_info.branch_no = t_bd_branch_info.branch_no
            LEFT JOIN t_sys_operator ON t_rm_tend_luggage_info.oper_id = t_sys_operator.oper_id
            LEFT JOIN t_bd_item_cls ON t_bd_item_info.item_clsno = t_bd_item_cls.item_clsno
            LEFT JOIN t_bd_item_brand ON t_bd_item_info.item_brand = t_bd_item_brand.item_brand
            {0}  
                 group by  t_rm_tend_luggage_info.branch_no,     
						   t_bd_branch_info.branch_name,
                           t_rm_tend_luggage_info.limit_qty,   
                           t_rm_tend_luggage_info.oper_id, 
                           t_sys_operator.oper_name, 
                           t_rm_tend_luggage_info.oper_date, 
                           t_rm_tend_luggage_info.card_no,   
						   t_rm_tend_luggage_info.cust_name,   
                           t_rm_tend_luggage_info.cust_tel,   
                           t_rm_tend_luggage_info.memo,
                           t_rm_tend_luggage_info.other2, 
                           t_rm_tend_luggage_info.sell_way,
                           t_rm_tend_luggage_info.flow_no,
                           t_bd_item_info.item_no,
                           t_bd_item_info.item_name,  
                           t_bd_item_info.item_subno, 
                           t_bd_item_info.item_clsno, 
                           t_bd_item_cls.item_clsname,
                           t_rm_tend_luggage_info.item_no,     
                           t_bd_item_info.item_brand, 
                           t_bd_item_brand.item_brandname,
                           t_bd_item_info.unit_no,
                           t_rm_tend_luggage_info.sale_man,
                           t_rm_saleman.sale_name,
                           t_rm_tend_luggage_info.item_barcode,
                           t_im_barcode_stock.produce_date,
                           t_im_barcode_stock.valid_date                          
            having (sum(limit_qty) - isnull(sum(real_qty), 0) )>0 ";
            #region 拼装查询条件
            // Collects every condition as " AND ..." text so they can be chained after "WHERE 1=1"
            // in any combination.
            StringBuilder builder = new StringBuilder();
            // Added unconditionally, so the builder is never empty and a WHERE clause is always
            // produced below.
            builder.Append(" AND t_rm_tend_luggage_info.sell_way ='A' ");
            // Null (a cleared field sent as JSON null), blank or whitespace-only values add no
            // condition.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // The two date bounds are inclusive and independent: either one alone gives an
                // open-ended range.
                builder.Append(" AND t_rm_tend_luggage_info.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>()?.Trim()))
            {
                // The remaining filters use LIKE against a named parameter, so the value is never
                // spliced into the text, and any % or _ in the bound value acts as a wildcard.
                builder.Append(" AND t_rm_tend_luggage_info.flow_no LIKE @flow_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("other2") && !string.IsNullOrEmpty(conditions["other2"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.other2 LIKE @other2");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("cust_tel") && !string.IsNullOrEmpty(conditions["cust_tel"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.cust_tel LIKE @cust_tel");
            }
            if (conditions.ContainsKey("sell_way") && !string.IsNullOrEmpty(conditions["sell_way"].ToObject<string>()?.Trim()))
            {
                // This combines with the fixed sell_way = 'A' clause, so a value that does not
                // match 'A' leaves the report empty.
                builder.Append(" AND t_rm_tend_luggage_info.sell_way LIKE @sell_way");
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>()?.Trim()))
            {
                builder.Append(" AND t_rm_tend_luggage_info.item_barcode LIKE @item_barcode");
            }

            #region 营业部及管理部总用户权限控制
            // The grant text is pasted into the SQL as is, both after "=" and inside IN(...), so
            // it must already be valid SQL literal text for those positions. Operator 1001 skips
            // all of the branch checks below and sees every branch.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            if (currentOperId != "1001")//非超级用户
            {
                if (currentBranchNo != "0000")//营业部及管理部登录
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Compares the first four characters of the record's branch code with
                        // branch codes, so "00011" is treated as branch "0001".
                        if (IsBranchHeader(currentBranchNo))
                        {
                            //查询数据时，取当前账号的开头部
                            builder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = "
                                + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else//非总部，只允许取自己账务范围的数据查看
                        {
                            // Without the header flag, only records whose four-character branch
                            // prefix equals the single granted branch are kept.
                            builder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        // An always-false condition, so a branch login with no grant gets an empty
                        // report instead of unfiltered data.
                        builder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)//管理部登录且具有特殊权限
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // An area login at "0000" is limited to its granted branch list and also
                        // loses every branch whose trade_type is '1'.
                        builder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4) IN(" + grantBranch + ")");
                        builder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        // No grant for an area login also yields an always-false condition.
                        builder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")//管理部登录且无特殊权限
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Here the grant is checked only for being non-empty and is not used in
                        // the SQL. Records stay only if their branch prefix is not a branch with a
                        // header other than "0000" and is not a trade_type '1' branch.
                        builder.Append(" AND left(t_rm_tend_luggage_info.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        // An empty grant returns no rows here as well.
                        builder.Append(" AND 1=2");
                    }
                }
            }
            #endregion

            #region 商品业务员商品类别权限控制
            // This starting value is replaced by CheckDataGrant's out parameter before it is read.
            Domain.Admin.Contract.DataRightType dataRightType = Domain.Admin.Contract.DataRightType.BrandAuthority;
            string rightValue = "";
            bool isUsePriceAuth = UsePriceDataAuthorization();
            // Both checks run for every call, but the grant result only matters when price-data
            // authorisation is switched on. When it is off, no brand or class clause is added at
            // all.
            bool hasPriceGrant = CheckDataGrant(currentOperId, out dataRightType, out rightValue);
            if (isUsePriceAuth)
            {
                if (hasPriceGrant)
                {
                    // Brand and class grants are the only cases handled. Any other right type adds
                    // no clause. For class rights, the first two or the first one characters of
                    // item_clsno are matched against the list, in the same way as for brands.
                    if (dataRightType == Domain.Admin.Contract.DataRightType.BrandAuthority)
                    {
                        //品牌权限控制
                        string sysSetVal = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When the setting is "1", brand codes are matched whole. Otherwise they
                        // are matched by prefix, and a missing setting counts as "0".
                        if (sysSetVal == "1")//6位品牌标识
                        {
                            // rightValue is inserted as raw SQL, so it must already be a
                            // comma-separated list of quoted codes.
                            builder.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", rightValue);
                        }
                        else
                        {
                            // Brand "A123" passes if the list holds 'A1' or 'A', so granting a
                            // one-character code opens every brand that starts with it.
                            builder.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", rightValue);
                        }
                    }
                    else if (dataRightType == Domain.Admin.Contract.DataRightType.ClassAuthority)
                    {
                        //类别权限控制
                        builder.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", rightValue);
                    }
                }
                else
                {
                    // Price authorisation is on but the operator holds no grant, so every row is
                    // excluded.
                    builder.Append(" AND 1=2");
                }
            }
            #endregion

            #endregion
            // The check for an empty builder never fails here, because the sell_way clause is
            // always appended.
            string whereStr = builder.Length > 0 ? string.Format(" WHERE 1=1 {0}", builder.ToString()) : "";
            // The finished WHERE text replaces {0}, placing it just before GROUP BY. Any
            // parameters it names must be bound by whatever runs this SQL.
            string sqlString = string.Format(sql, whereStr);
            return sqlString;
        }

    }

    /// <summary>
    ///门店寄存账表结果集
    /// </summary>
    public partial class RptLuggageQueryQtyDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// Each property here matches a column alias in the query. Dates arrive as yyyy-mm-dd
        /// strings rather than DateTime values.
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        ///条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        ///生产日期
        /// </summary>
        public string produce_date { get; set; }
        /// <summary>
        ///有效日期
        /// </summary>
        public string valid_date { get; set; }
        /// <summary>
        /// 登记人
        /// </summary>
        public string oper_id { get; set; } 
        /// <summary>
        ///登记人名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 营业员名称
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        ///客户姓名
        /// </summary>
        public string cust_name { get; set; }
        /// <summary>
        ///客户电话
        /// </summary>
        public string cust_tel { get; set; }

        /// <summary>
        ///商品类型名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        ///商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        ///备注
        /// </summary>
        public string memo { get; set; }
    }
}
