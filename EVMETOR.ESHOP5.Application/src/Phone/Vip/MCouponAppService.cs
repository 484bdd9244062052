/*
 * Reads and updates coupon rows in t_rm_gift_certificate. GetCouponInfo loads one coupon joined
 * with its type and VIP owner, then derives a display status, a validity flag and a type name from
 * the raw codes. UpdateCouponStatus writes a new status, optionally with a memo, then re-reads the
 * row to confirm the stored value.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;


namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    /// <summary>
    /// 优惠券App应用层类
    /// </summary>
    public class MCouponAppService : BaseAppService
    {
        /// <summary>
        /// 获取优惠券信息
        /// </summary>
        /// <param name="no">券ID</param>
        /// <returns></returns>
        public MCouponDTO GetCouponInfo(string no)
        {
            // The LEFT JOINs keep the coupon even when cert_code or card_id has no match, leaving
            // cert_type, card_id or vip_name null.
            var sql_coupon = @"SELECT a.giftcert_no, a.gift_money, a.status, a.end_date,
b.cert_type, c.card_id, c.vip_name
FROM t_rm_gift_certificate a WITH(NOLOCK)
LEFT JOIN t_rm_giftcert_baseinfo b WITH(NOLOCK) ON a.cert_code = b.cert_code
LEFT JOIN t_rm_vip_info c WITH(NOLOCK) ON a.card_id = c.card_id
WHERE a.giftcert_no = @giftcert_no";
            var sqlpar_no = new SqlParameter("@giftcert_no", System.Data.SqlDbType.VarChar) { Value = no };
            // An unknown number gives null, which is returned without any derived fields being
            // set.
            var ret = this.Repository.Database.SqlQuery<MCouponDTO>(sql_coupon, sqlpar_no).FirstOrDefault();
            if (ret != null)
            {
                // Only status '1' sets is_valid. '2' and '3' get their own names, and any other
                // value, null included, is named invalid.
                switch (ret.status)
                {
                    case "1":
                        ret.is_valid = true;
                        ret.status_name = "可用";
                        break;
                    case "2":
                        ret.status_name = "已终止";
                        break;
                    case "3":
                        ret.status_name = "已用";
                        break;
                    default:
                        ret.status_name = "无效";
                        break;
                }
                // A valid coupon with no end date, or with an end date before today, becomes
                // expired. The end day itself still counts as valid, because only the date parts
                // are compared.
                if (ret.is_valid && (ret.end_date == null || ret.end_date.Value.Date < DateTime.Today))
                {
                    ret.status_name = "已过期";
                    ret.is_valid = false;
                }
                // Unknown cert_type values, including null from the join, leave type_name null.
                switch (ret.cert_type)
                {
                    case "0":
                        ret.type_name = "代金券";
                        break;
                    case "1":
                        ret.type_name = "领用券";
                        break;
                    case "2":
                        ret.type_name = "折扣券";
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 更改券状态并检测是否成功
        /// </summary>
        /// <param name="no">券ID</param>
        /// <param name="status">状态值</param>
        /// <param name="memo">备注</param>
        /// <returns></returns>
        public bool UpdateCouponStatus(string no, string status, string memo)
        {
            // The memo assignment appears in the SQL only when memo is non-empty, so an empty memo
            // keeps the stored memo.
            var sql_updatecoupon =
                "UPDATE t_rm_gift_certificate SET status = @status "
                + (string.IsNullOrEmpty(memo) ? string.Empty : ", memo = @memo ") +
@"WHERE giftcert_no = @giftcert_no";
            var sqlpars = new SqlParameter[]
            {
                new SqlParameter("@status", System.Data.SqlDbType.Char) { Value = status },
                new SqlParameter("@giftcert_no", System.Data.SqlDbType.VarChar) { Value = no },
                new SqlParameter("@memo", System.Data.SqlDbType.NVarChar) { Value = memo ?? string.Empty },
            };
            this.Repository.Database.ExecuteSqlCommand(sql_updatecoupon, sqlpars);

            var sql_checkcoupon =
@"SELECT status FROM t_rm_gift_certificate WITH(NOLOCK) WHERE giftcert_no = @giftcert_no";
            var sqlpar_no = new SqlParameter("@giftcert_no", System.Data.SqlDbType.VarChar) { Value = no };
            // A missing coupon reads as null, so the result is false. The check compares the
            // stored value, so it is also true when the coupon already had that status.
            var s = this.Repository.Database.SqlQuery<string>(sql_checkcoupon, sqlpar_no).FirstOrDefault();
            return s == status;
        }
    }
}
