/*
 * Supplies the phone report base class with a VIP detail query and its parameters. Each row joins
 * a VIP with mom-and-baby details, card type and diaper brand. Dates are formatted as yyyy-mm-dd
 * text, and subqueries compute the latest payflow date and a comma-joined tag list. A non-blank
 * card_id narrows the query to one card. GetSqlString and GetParams use the same test, so @card_id
 * is supplied exactly when the query references it.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Text;
using System.Security.Cryptography;
namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    public class MVipInfoAppService : BasePhoneReportAppService<MVipInfoDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder strfilter = new StringBuilder();
            // vip_tel falls back to mobile when vip_tel is an empty string. The FOR XML PATH
            // subquery joins tag names with commas, and STUFF drops the leading one, so ',A,B'
            // becomes 'A,B'. Any bth_flag other than '0', and any baby_sex other than 'M' (null
            // included), gets the second label. A card with several mombaby rows appears once per
            // row.
            var sqlString = @" SELECT 
                                info.card_id,dbo.fn_getName_Tel_Show('0',info.vip_name) as vip_name,
                                dbo.fn_getName_Tel_Show('1',(CASE info.vip_tel WHEN '' THEN info.mobile ELSE info.vip_tel end)) AS vip_tel,
                                ISNULL(type.type_name,'') AS type_name,
                                birthday = CONVERT(VARCHAR(10),info.birthday,120),
                                latest_consum_date = isnull((SELECT TOP 1 (CASE oper_date WHEN NULL THEN '' ELSE CONVERT(VARCHAR(10),oper_date,120) END) FROM dbo.t_rm_payflow WHERE card_id=info.card_id AND flow_id=1 ORDER BY oper_date desc),''),
                                vip_tag=ISNULL((SELECT stuff((select ',' + b.tag_name FROM t_rm_vip_info_tag t,t_bd_vip_tag b WHERE t.tag_id=b.tag_id and t.card_id=info.card_id for xml path('')),1,1,'')),''),
                                baby.mother_name,
                                pre_birthdate = CONVERT(VARCHAR(10),baby.pre_birthdate,120),
                                baby.baby_name,
                                baby_birthday = CONVERT(VARCHAR(10),baby.baby_birthday,120),
                                birth_flag = (CASE info.bth_flag WHEN '0' THEN '公历' ELSE '农历'END),
                                baby_sex=(CASE baby.baby_sex WHEN 'M' THEN '男' ELSE '女' END),
                                diaper_brand = ISNULL(b.item_brandname,''),
                                oper_date=convert(varchar(10),info.oper_date,120)
                                FROM t_rm_vip_info info
                                LEFT JOIN t_rm_vip_info_spec_mombaby baby ON baby.card_id = info.card_id
                                LEFT JOIN t_rm_vip_type type ON info.card_type=type.type_id
                                LEFT JOIN dbo.t_bd_item_brand b ON baby.diaper_brand=b.item_brand
                                WHERE 1=1 {0}";
            // The same trim-and-empty test appears in GetParams, keeping the clause and its
            // parameter in step.
            if (conditions.ContainsKey("card_id")&& !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                strfilter.Append(" AND info.card_id = @card_id");
            }
            // With no card_id the filter is empty, leaving WHERE 1=1, so every VIP row is
            // returned.
            string strSql =string.Format(sqlString, strfilter);
            return strSql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            var result = new List<SqlParameter>();
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Typed as VarChar with size 20 and compared by equality, so the trimmed card id
                // must match info.card_id exactly.
                result.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 20 });
            }
            return result;
        }

        protected override string GetDefaultSort()
        {
            return "";
        }
    }
}
