/*
 * Builds the new-item report query. GetSqlString reads the active new-product setting through
 * SysSystemAppService.GetFeatureNewSet and takes the day count that follows '/' in its value.
 * GetNewItem picks one of three SQL texts over t_bd_item_info based on which setting matched, and
 * returns an empty string when no setting is active. GetParams supplies the four LIKE parameters
 * that every one of those texts refers to. The other overrides give an empty summary query and
 * item_no as the default sort. RptNewItemQueryDTO describes the report row by the same names as
 * the SQL aliases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Cloth.Feature;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public class RptNewItemQueryAppService : BaseReportAppService<RptNewItemQueryDTO>
    {
        /// <summary>
        /// Builds the new-item SQL for whichever new-product rule is active. strDay is placed
        /// directly into the text as the day limit. An unrecognised sys_var_id gives an empty
        /// string.
        /// </summary>
        private static string GetNewItem(t_sys_system sysSetting, string strDay)
        {
            // The builder stays empty unless one branch below matches, so an unknown sys_var_id
            // gives "".
            StringBuilder txtSql = new StringBuilder();
            // EFeature.ToString() yields the member name, so sys_var_id must hold that exact name,
            // with the same case and no padding, for a branch to match.
            if (sysSetting.sys_var_id == EFeature.NewProductFeatureFirst.ToString())
            {
                // Rule one treats an item as new when its build_date is within strDay days of
                // today. A null build_date is treated as 1900-01-01, which excludes the item.
                txtSql.Append(string.Format(@"SELECT (select item_clsname from t_bd_item_cls where item_clsno = a.item_clsno) as item_clsno,
	                 a.item_no,
                     a.item_subno,
	                 a.item_name,
	                 a.item_size,
                     (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  a.item_brand) as item_brand,
	                 (select fabric_name from t_bd_fabric_code where fabric_id = a.fabric_no) as metrial_no,
	                 a.product_area,
	                 a.price as in_price,a.item_picture,
	                 a.sale_price,
	                 a.vip_price
                     FROM  t_bd_item_info a
                     WHERE 
	                 a.item_no like @item_no AND
                     a.item_brand like @item_brand AND 
                     a.item_clsno like @item_clsno AND  
                    DATEDIFF( day, IsNull(a.build_date,'1900-01-01'), GetDate() ) <= {0} and
                    a.main_supcust like @Suppliert 
                    and a.combine_sta={1}
                 ", strDay, 0));
            }else if(sysSetting.sys_var_id == EFeature.NewProductFeatureSecond.ToString())
            {
                // Rule two selects each item's earliest approved 'PI' sheet date as work_date. The
                // derived table keeps only items whose work_date is within strDay days of
                // today.
                txtSql.Append(@"select * 
                          from (SELECT (select item_clsname from t_bd_item_cls where item_clsno = a.item_clsno) as item_clsno,
       		              a.item_no,
      		              a.item_subno,
			          a.item_name,a.item_picture,
			          a.item_size,
                         (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  a.item_brand) as item_brand,
			         (select fabric_name from t_bd_fabric_code where fabric_id = a.fabric_no) as metrial_no,
			          a.product_area,
			          a.price as in_price,
			          a.sale_price,
			          a.vip_price,
     		              (select top 1 m.work_date from t_pm_sheet_master m,t_pm_sheet_detail d where m.sheet_no = d.sheet_no and
     		              m.trans_no = 'PI' and 
      		              m.approve_flag = '1' and
      		              a.item_no = d.item_no   order by m.work_date asc)  work_date
		                  FROM   t_bd_item_info a
		                  WHERE 
     		          a.item_no like @item_no AND
     		          a.item_brand like @item_brand AND 
                      a.item_clsno like @item_clsno AND
                      a.main_supcust like @Suppliert 
                     and a.combine_sta='" + 0 + @"'
                            ) t
                          where  DATEDIFF( day, IsNull(t.work_date,'1900-01-01'), GetDate() ) <= " + strDay + @"
                ");
            }else if(sysSetting.sys_var_id == EFeature.NewProductFeatureThird.ToString())
            {
                // Rule three requires a non-empty newprod_tiem and measures the strDay window from
                // that date.
                txtSql.Append(@"SELECT (select item_clsname from t_bd_item_cls where item_clsno = a.item_clsno) as item_clsno,
	                 a.item_no,
                     a.item_subno,
	                 a.item_name,
	                 a.item_size,
                    (select item_brandname from t_bd_item_brand where t_bd_item_brand.item_brand =  a.item_brand) as item_brand,
	                (select fabric_name from t_bd_fabric_code where fabric_id = a.fabric_no) as metrial_no,
	                 a.product_area,
	                 a.price as in_price,a.item_picture,
	                 a.sale_price,
	                 a.vip_price
                     FROM  t_bd_item_info a
                     WHERE 
	                 a.item_no like @item_no AND  
                     a.item_brand like @item_brand AND  
                     IsNull(a.newprod_tiem,'')<>'' AND
                     a.item_clsno like @item_clsno AND 
                     a.main_supcust like @Suppliert AND ");
                // This second Append completes the WHERE clause left open by the trailing AND in
                // the text above. The two appends must stay together, or the statement would end
                // in AND. The format argument 0 makes the text read combine_sta=0.
                txtSql.Append(string.Format(" DATEDIFF( day, IsNull(a.newprod_tiem,'1900-01-01'), GetDate() ) <= {0}   and a.combine_sta={1} ", strDay, 0));
            }
            // Every branch selects item_no, item_subno, item_name, item_size, item_picture and the
            // three prices. Rule two also returns work_date.
            return txtSql.ToString();
        }
        /// <summary>
        /// 按启用的新品规则(经营特性设置，值为“1/天数”)取 SQL
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // A new SysSystemAppService is built on each call, and with it its own
            // EvmetorRepository and the two settings services.
            t_sys_system setting = new SysSystemAppService().GetFeatureNewSet();
            // GetFeatureNewSet only returns a row whose value has a '/' after the first character,
            // so IndexOf never returns -1 here. For example, "1/30" gives IndexOf 1, and
            // Substring(2) gives "30", which becomes the day limit in the SQL.
            return setting == null ? "" : GetNewItem(setting, setting.sys_var_value.Substring(setting.sys_var_value.IndexOf('/') + 1));
        }

        /// <summary>
        /// No summary query is built for this report.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "";
        }

        /// <summary>
        /// item_no is a safe default sort key because every rule's result set has an item_no
        /// column.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// All four parameters are always added, because every rule's SQL refers to them. Missing
        /// values become "%", which matches any non-null column. Matching is prefix-only, so "AB"
        /// gives "AB%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var lst = new List<SqlParameter>();

            // strTmp is reset before each condition, so a value from one key never carries over
            // into the next parameter.
            string strTmp = "";
            // The ?. chain lets a key whose token is null get past the check without throwing. A
            // value made only of whitespace trims to "", so it also falls back to a bare "%".
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"]?.ToObject<string>()?.Trim()))
            {
                strTmp = conditions["item_no"].ToObject<string>().Trim();
            }
            // A request item_no of " AB1 " becomes "AB1%". A missing key becomes "%".
            lst.Add(new SqlParameter("@item_no", strTmp + "%"));

            strTmp = "";
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"]?.ToObject<string>()?.Trim()))
            {
                strTmp = conditions["item_clsno"].ToObject<string>().Trim();
            }
            // The parameter names must match the @ names in the SQL text exactly, because
            // SqlParameters bind by name, not by position.
            lst.Add(new SqlParameter("@item_clsno", strTmp + "%"));

            strTmp = "";
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"]?.ToObject<string>()?.Trim()))
            {
                strTmp = conditions["item_brand"].ToObject<string>().Trim();
            }
            // A brand filter is compared against a.item_brand, the brand code. The brand name in
            // the result comes from a subquery.
            lst.Add(new SqlParameter("@item_brand", strTmp + "%"));  

            strTmp = "";
            // The request key is "supplier", but the parameter is named @Suppliert to match the
            // SQL text's a.main_supcust like @Suppliert. Renaming either one means changing both.
            if (conditions.ContainsKey("supplier") && !string.IsNullOrEmpty(conditions["supplier"]?.ToObject<string>()?.Trim()))
            {
                strTmp = conditions["supplier"].ToObject<string>().Trim();
            }
            lst.Add(new SqlParameter("@Suppliert", strTmp + "%"));

            // The list order does not matter, since each parameter is bound by name.
            return lst;
        }
    }
    /// <summary>
    /// The properties use the SQL alias names. item_clsno, item_brand and metrial_no hold the names
    /// looked up by subqueries rather than codes, and in_price holds a.price.
    /// </summary>
    public class RptNewItemQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 款码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 色码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 商品分类
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 码数
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 材质
        /// </summary>
        public string metrial_no { get; set; }

        /// <summary>
        /// 货品区域
        /// </summary>
        public string product_area { get; set; }

        /// <summary>
        /// 进货价
        /// </summary>
        public decimal in_price { get; set; }

        /// <summary>
        /// 吊牌价
        /// </summary>
        public decimal sale_price { get; set; }

        /// <summary>
        /// 会员价
        /// </summary>
        public decimal vip_price { get; set; }


    }
}
