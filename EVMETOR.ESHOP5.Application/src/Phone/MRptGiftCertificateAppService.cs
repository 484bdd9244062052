/*
 * Lists the gift certificates tied to member cards whose computed status is 1, optionally for one
 * card. GetSqlString adds the card filter only when card_id is given, and GetParams adds @card_id
 * under the same test, so the SQL never names a parameter that is not bound.
 */
using System.Collections.Generic; 
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 礼品券
    /// </summary>
    public class MRptGiftCertificateAppService : BasePhoneReportAppService<MRptGiftCertificateDTO>
    {
      
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, 
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder cardIdBuilder = new StringBuilder();
            // Style 121 turns dates into yyyy-mm-dd text, so the string comparisons order by day.
            // Stored status 2 and 3 are kept; any other status becomes 1 when today lies within or
            // before the begin/end window, and 2 otherwise. The outer like '1%' then keeps only
            // status 1; for example, a certificate not stored as 2 or 3 whose end day has passed
            // becomes 2 and drops out.
            string sqlString = @"
 select * from 
( 
	select a.giftcert_no,c.memo as giftcert_name, a.gift_type,a.gift_money,
    (case status when '2' then '已终止' when '3' then '已用'
	else (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),a.begin_date,121) 
	and convert(varchar(10),a.end_date,121)) then '可用' when (convert(varchar(10),getdate(),121)<convert(varchar(10),a.begin_date,121)) 
	then '可用' else '已终止' end ) end ) as cert_status,
    (case status when '2' then '2' when '3' then '3'  else 
    (case when (convert(varchar(10),getdate(),121) between convert(varchar(10),a.begin_date,121)
     and convert(varchar(10),a.end_date,121)) then '1' when (convert(varchar(10),getdate(),121)<convert(varchar(10),a.begin_date,121)) 
     then '1' else '2' end ) end ) as status,
     a.card_id,b.vip_name,
     CONVERT(varchar(10),a.begin_date,121) as begin_date,CONVERT(varchar(10),a.end_date,121) as end_date
	from t_rm_gift_certificate a with(nolock)
	left outer join t_rm_vip_info b with(nolock) on a.card_id=b.card_id
	left outer join t_rm_giftcert_baseinfo c with(nolock) on a.cert_code=c.cert_code
	WHERE 1=1  AND isnull(a.card_id,'') <> '' {0}
	--AND a.card_id like  '2005%' 
) a 
where a.status like '1%' ";

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                cardIdBuilder.Append(" AND a.card_id = @card_id ");
            }
            var sbSql = string.Format(sqlString,cardIdBuilder);

            return sbSql;

        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            
            List<SqlParameter> param = new List<SqlParameter>();
           
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim()) { SqlDbType = System.Data.SqlDbType.VarChar,Size=20 });
            }
           
            return param;
        }

        protected override string GetDefaultSort()
        {
            // Rows default to ascending end date, so the soonest-expiring certificates come first.
            return "end_date asc";
        }
    }
}
