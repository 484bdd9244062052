/*
 * Turns a dictionary of JSON filter conditions into SQL parameters for an item report and names
 * item_no as its default sort column. Both methods override hooks of the generic base report
 * service, typed to RptItemBackQueryDTO. GetParams adds a parameter only for a condition key that
 * is present and not blank after trimming, so an empty dictionary yields an empty list.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    public partial class RptItemBackQueryAppService : BaseReportAppService<RptItemBackQueryDTO>
    {

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> para = new List<SqlParameter>();
            // item_no is the only condition wrapped in wildcards on both sides, so " ab " becomes
            // "%ab%" and matches the text anywhere in the value.
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
               // item_subno, item_clsno, supcust_no and item_barcode get only a trailing wildcard,
               // so " 10 " becomes "10%" and matches values that start with 10.
               para.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()+"%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                para.Add(new SqlParameter("@item_barcode",  conditions["item_barcode"].ToObject<string>().Trim()+"%"));
            }
            if(conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no is passed trimmed with no wildcard, unlike the other conditions.
                para.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() ));

            }
            return para;
        }
    }
}
