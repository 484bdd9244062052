using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity.PublicType;
using System.Data.SqlClient;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Item licence report. Only the parameters and the sort are shown here; the SQL text is
    /// supplied elsewhere.
    /// </summary>
    public class RptItemLicenceAppService : BaseReportAppService<RptItemLicenceDTO>
    {
        private IOperService _operSrv;

        /// <summary>
        /// Static, so the value is shared by every instance and every request, and the last call to
        /// getLicesenceFlag overwrites it.
        /// </summary>
        public static string flagGetLicen;

        public RptItemLicenceAppService()
        {
            _operSrv = new Domain.Admin.Implement.OperService();
        }

        /// <summary>
        /// Reads the operator's get_licesence_flag and also stores it in the shared static field.
        /// </summary>
        public string getLicesenceFlag(string oper_id)
        {
            flagGetLicen = _operSrv.GetOperator(oper_id).get_licesence_flag;
            return flagGetLicen;
        }



        protected override string GetSumSqlString()
        {


            return "";


        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            #region 条件参数
            if (conditions.ContainsKey("item_no")
                && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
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
                // Prefix match for the class, contains match for the other item fields.
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno")
               && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_subno", "%" + conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no")
               && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no is also a prefix match, so "01" covers every branch whose number
                // starts with 01.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            #endregion
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            // The sort names branch_no, sheet_no and item_no, so the query must return those
            // columns.
            return "branch_no,sheet_no,item_no";
        }


    }
}
