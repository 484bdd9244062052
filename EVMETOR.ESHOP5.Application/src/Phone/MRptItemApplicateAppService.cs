/*
 * Builds the SQL text and its parameter list for a phone report of item applications with
 * approve_flag '0', returning code, name and prices. GetSqlString adds a filter for branch prefix,
 * free-text search, the current user's item data grant and, outside branch "0000", the caller's
 * own branch. GetParams reads the same conditions with the same test (key present and non-blank
 * after trimming), so each @placeholder added to the WHERE text gets a matching SqlParameter. The
 * grant lists and the caller's branch are written into the SQL text, while the user-entered values
 * travel as parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;

using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;


namespace EVMETOR.ESHOP5.Application.Phone
{  
    public class MRptItemApplicateAppService : BasePhoneReportAppService<MRptItemApplicateDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder where = new StringBuilder();

            // The constant 'a'='a' test lets every added filter begin with AND, and {0} takes the
            // filter text through string.Format, so any literal brace added here would be read as
            // a format item.
            string SQL = @"SELECT rtrim(item_no)as item_no,item_name,price,base_price
                                FROM t_bd_appitem_info 
                                WHERE 'a'='a' and approve_flag = '0' {0}";

            //门店
            if (conditions.ContainsKey("app_branch_no") && !string.IsNullOrEmpty(conditions["app_branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND app_branch_no like @app_branch_no ");
            }           

            //条码
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                where.Append(" AND (item_no like @query or item_name like @query or item_subno like @query or item_rem like @query or item_subname like @query\r\n                               OR item_no in(select item_no from t_bd_item_barcode where item_barcode like @query) )");
            }
            // 用户商品数据权限
            if (PublicComponent.GlobalContext.Gvar.DataGrantType == "0" && !string.IsNullOrEmpty(PublicComponent.GlobalContext.Gvar.ItemClsDataGrant))
            {
                where.Append(" AND left(item_clsno,2) in (" + PublicComponent.GlobalContext.Gvar.ItemClsDataGrant + ") ");
            }
            else if (PublicComponent.GlobalContext.Gvar.DataGrantType == "1" && !string.IsNullOrEmpty(PublicComponent.GlobalContext.Gvar.ItemBrandDataGrant))
            {
                // With grant type "1", the brand_one_level_6bit setting (default "0") picks the
                // match: "1" compares the whole item_brand with the granted list, any other value
                // compares only its first two characters.
                string syssetPara = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(syssetPara))
                {
                    where.Append("AND item_brand in (" + PublicComponent.GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
                else
                {
                    where.Append("AND left(item_brand,2) in (" + PublicComponent.GlobalContext.Gvar.ItemBrandDataGrant + ") ");
                }
            }

            // 非总部只能查看本店的数据
            if (currentBranchNo != "0000")
            {
                where.Append("AND app_branch_no = '" + (currentBranchNo ?? string.Empty).Replace("'", "''") + "'  ");
            }

            // When no condition applies, the builder is empty and only the approval filter
            // remains.
            string sql = string.Format(SQL, where);
            return sql;

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> listParams = new List<SqlParameter>();

            //门店
            if (conditions.ContainsKey("app_branch_no") && !string.IsNullOrEmpty(conditions["app_branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % makes this a prefix match, e.g. "01" becomes "01%" and matches
                // "0105"; Size 6 limits the text sent, % included, to six characters.
                listParams.Add(new SqlParameter("@app_branch_no", conditions["app_branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 6 });
            }
            //编码、名称、简称、规格、品名、条码
            if (conditions.ContainsKey("query") && !string.IsNullOrEmpty(conditions["query"].ToObject<string>().Trim()))
            {
                // Wrapping in % matches the text anywhere in the code, names, remarks or barcodes,
                // e.g. "cola" becomes "%cola%"; Size 40 caps the length sent.
                listParams.Add(new SqlParameter("@query", "%" + conditions["query"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 40 });
            }

            return listParams;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// One result row; the property names equal the column names in the SELECT.
    /// </summary>
    public class MRptItemApplicateDTO : BasePhoneReportDTO
    {
        public string item_no { get; set; }
        public string item_name { get; set; }
        /// <summary>
        /// Nullable so that a NULL price can be held without an error.
        /// </summary>
        public decimal? price { get; set; }
    }
}
