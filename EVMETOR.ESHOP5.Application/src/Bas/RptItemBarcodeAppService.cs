/*
 * Builds the item barcode report query: barcode rows joined to item info, with the class name and
 * six code names looked up by subquery. GetSqlString adds a filter clause for each non-blank
 * condition, and GetParams adds the matching parameter under the same test. This keeps every @
 * name in the SQL paired with a value, so the two methods must be changed together.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemBarcodeAppService : BaseReportAppService<RptItemBarcodeDTO>
    {

        /// <summary>
        /// Only item_no, item_barcode, item_clsno and item_subno are read from conditions. A value
        /// that is blank after trimming adds no clause.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sb = new StringBuilder();
            // Each pro_codeN is replaced by the code_name whose type_no is 'SN' and whose code_id
            // matches, or null when no row matches. {0} receives the filter clauses, so the text
            // must hold no other braces for string.Format.
            sb.Append(@" select a.item_no ,
                        b.item_name,
                        a.item_barcode, 
                        b.item_subno,
                        b.item_clsno  ,
b.item_picture,
                        (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = b.item_clsno ) as item_clsname,
                        a.modify_date,
     (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=b.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=b.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=b.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=b.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=b.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=b.pro_code6) as pro_code6     
                        from t_bd_item_barcode a, t_bd_item_info b
                        where a.item_no = b.item_no {0}
                        ");
            var conditionStr = new StringBuilder();
            #region 拼接条件

            if (conditions.ContainsKey("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("item_barcode")
                && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                // Barcode matching uses a contains pattern, so partial barcodes are found.
                conditionStr.Append(" AND a.item_barcode like @item_barcode ");
            }
            if (conditions.ContainsKey("item_clsno")
                && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // This is matched against a prefix pattern built in GetParams, unlike the other
                // three fields.
                conditionStr.Append(" AND b.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_subno")
                && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                conditionStr.Append(" AND b.item_subno like @item_subno");
            }

            #endregion
            string conditionsStr = conditionStr.Length > 0 ? conditionStr.ToString() : "";
            // With no conditions, {0} becomes empty and only the item_no join remains in the where
            // clause.
            string sqlStr = string.Format(sb.ToString(), conditionsStr);

            return sqlStr;

        }

        protected override string GetSumSqlString()
        {


            return "";


        }

        /// <summary>
        /// Sorts by item_no, a column the select exposes without a table alias.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }
        /// <summary>
        /// Re-applies the same blank test as GetSqlString; a parameter added without its clause, or
        /// the reverse, would break the query.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            #region 条件参数
            if (conditions.ContainsKey("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Contains match: item_no "123" becomes "%123%".
                sqlParams.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode")
                && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_barcode", "%" + conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno")
                 && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // Prefix match only: class "01" becomes "01%", matching 0101 but not 1001.
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno")
                 && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", "%" + conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            #endregion

            return sqlParams;
        }

    }
}
