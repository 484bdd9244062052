/*
 * Maps PLUS membership plan data between DTOs and the t_rm_vip_plus entity. CreateEntity copies
 * the plan fields onto a new entity and, for a new plan with no number, gives it the next
 * four-digit plus_no from the database. It then builds a readable memo from the DTO's price,
 * validity, commission, coupon, points and discount settings, capped at 1000 characters.
 * IsVipFuncOn reads a system setting on every access. The DTO classes carry detail, list,
 * gift-coupon and per-goods data.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// PLUS会员方案 
    /// </summary>
    public partial class PlusVipPlanAppService : BaseInfoAppService<PlusVipPlanListDTO, PlusVipPlanDTO, t_rm_vip_plus>
    {
        /// <summary>
        /// 获取VIP功能开启参数
        /// </summary>
        public bool IsVipFuncOn
        {
            get
            {
                // The setting defaults to "0" when absent, so the feature counts as on for any
                // stored value other than "0".
                var op = this.SysSettingSrv.GetSystemValByVarId("vafunc_19", "0");
                return !"0".Equals(op);
            }
        }

        #region Private

        /// <summary>
        /// 默认Linq的Orderby表达式
        /// </summary>
        /// <returns></returns>
        protected override Expression<Func<PlusVipPlanListDTO, object>> CreateDefaultOrderByExpression()
        {
            // List queries sort by plan number unless the caller gives another order.
            Expression<Func<PlusVipPlanListDTO, object>> result = t => t.plus_no;
            return result;
        }


        /// <summary>
        /// 根据DTO创建实体
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <returns></returns>
        protected override t_rm_vip_plus CreateEntity(PlusVipPlanDTO dto, string operId)
        {
            // Copies the stored fields only; the coupon, points and discount fields on the DTO
            // appear only in the memo text below.
            var entity = new t_rm_vip_plus()
            {
                flow_id = dto.flow_id,
                plus_no = dto.plus_no,
                plus_name = dto.plus_name,
                demo_flag = dto.demo_flag,
                sale_price = dto.sale_price,
                source_price = dto.source_price,
                vip_type = dto.vip_type,
                valid_days = dto.valid_days,
                dpfm_type = dto.dpfm_type,
                return_rate = dto.return_rate,
                limit_consume = dto.limit_consume,
                consume_rate = dto.consume_rate,
                spec_flag = dto.spec_flag,
                check_flag = dto.check_flag,
                check_items = dto.check_items,
                upgrade_cardtype = dto.upgrade_cardtype
            };

            // Numbering happens only for a new plan (flow_id 0) with no number given. It must run
            // before the memo is built, because it writes the number back into dto.plus_no and the
            // memo reads it there.
            if (dto.flow_id == 0 && string.IsNullOrEmpty(dto.plus_no))
            {
                // The SQL Server LIKE pattern matches only numbers of exactly four digits. With
                // equal length, the string MAX is also the numeric maximum.
                var maxno = Repository.Database.SqlQuery<string>(
                   "SELECT MAX(plus_no) FROM t_rm_vip_plus WHERE plus_no like '[0-9][0-9][0-9][0-9]'").FirstOrDefault();
                // If no four-digit number exists yet, numbering starts at 0001.
                if (String.IsNullOrEmpty(maxno))
                {
                    dto.plus_no = "0001";
                }
                else
                {
                    // For example, "0041" trims to "41", parses to 41, and becomes "0042".
                    var intno = SIString.TryInt(maxno.TrimStart('0'));
                    dto.plus_no = ((intno + 1)).ToString().PadLeft(4, '0');
                }
                entity.plus_no = dto.plus_no;
            }

            // When spec_flag is "0", the check settings are blanked whatever the DTO sent.
            if (dto.spec_flag == "0")
            {
                entity.check_flag = string.Empty;
                entity.check_items = string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            // Trial plans (demo_flag "1") get the bracketed marker at the very start of the memo.
            if ("1".Equals(dto.demo_flag))
            {
                sb.Append("【体验方案】");
            }
            // Prices use two decimals, days use none, and rates and limits use four. The level
            // shown is vip_type_name, not the stored vip_type code. A dpfm_type of "0" reads as by
            // amount; any other value reads as by ratio.
            sb.AppendFormat("方案编号：{0}，方案名称：{1}，售价：¥{2:N2}，原售价：¥{3:N2}，有效期：{4:N0}天，会员等级：{5}，提成方式：{6}，提成值：{7:N4}，每月消费限额：{8:N4}，消费返利（按比率）：{9:N4}。",
                dto.plus_no,
                dto.plus_name,
                dto.sale_price,
                dto.source_price,
                dto.valid_days,
                dto.vip_type_name,
                "0".Equals(dto.dpfm_type) ? "按金额" : "按比率",
                dto.return_rate,
                dto.limit_consume,
                dto.consume_rate);
            if (dto.new_flag)
            {
                // Each optional section starts on its own line after the summary sentence.
                sb.AppendLine();
                // A delay of zero or less means the coupon is given at once. A positive value such
                // as 7 reads as given after 7 days.
                if (dto.new_date <= 0)
                {
                    sb.AppendFormat("新购买PLUS会员立即赠送1张优惠券：{0}。", dto.new_cert_name);
                }
                else
                {
                    sb.AppendFormat("新购买PLUS会员{0:N0}天后赠送1张优惠券：{1}。", dto.new_date, dto.new_cert_name);
                }
            }
            if (dto.new_bag_flag)
            {
                sb.AppendLine();
                // Same rule as the single coupon: zero or less means the bag is given at once.
                if (dto.new_bag_date <= 0)
                {
                    sb.AppendFormat("新购买PLUS会员立即赠送1个券包：{0}。", dto.new_certbag_name);
                }
                else
                {
                    sb.AppendFormat("新购买PLUS会员{0:N0}天后赠送1个券包：{1}。", dto.new_bag_date, dto.new_certbag_name);
                }
            }
            if (dto.static_flag)
            {
                sb.AppendLine();
                // static_date is shown as the day of the month the coupon is given.
                sb.AppendFormat("每月固定{0:N0}号赠送1张优惠券：{1}。", dto.static_date, dto.static_cert_name);
            }
            if (dto.static_bag_flag)
            {
                sb.AppendLine();
                sb.AppendFormat("每月固定{0:N0}号赠送1个券包：{1}。", dto.static_bag_date, dto.static_certbag_name);
            }
            if (dto.integralFlag)
            {
                sb.AppendLine();
                // integral is nullable. When it is null, AppendFormat writes an empty string in
                // its place.
                sb.AppendFormat("PLUS会员积分翻 {0}倍。", dto.integral);
            }

            if (dto.discountFlag1)
            {
                sb.AppendLine();
                sb.Append("支持会员折扣基础上进行折扣促销。");
            }
            if (dto.discountFlag2)
            {
                sb.AppendLine();
                sb.Append("支持会员价基础上进行折扣促销。");
            }
            if (dto.discountFlag3)
            {
                sb.AppendLine();
                sb.Append("支持PLUS价基础上进行折扣促销。");
            }

            // Keeps only the first 1000 characters.
            if (sb.Length > 1000)
            {
                sb.Remove(1000, sb.Length - 1000);
            }

            // Puts the trial marker back at the front if the final text does not contain it.
            if ("1".Equals(dto.demo_flag) && !sb.ToString().Contains("【体验方案】"))
            {
                sb.Insert(0, "【体验方案】");
            }

            // The memo always comes from the composed text; dto.memo is not read here.
            entity.memo = sb.ToString();

            return entity;
        }

        #endregion
    }

    /// <summary>
    /// PLUS会员方案详细
    /// </summary>
    public class PlusVipPlanDTO : BaseEntityDTO
    {
        /// <summary>
        /// Zero together with an empty plus_no makes CreateEntity assign a new number.
        /// </summary>
        public decimal flow_id { get; set; }
        public string plus_no { get; set; }
        public string plus_name { get; set; }
        public decimal sale_price { get; set; }
        public int valid_days { get; set; }
        public string vip_type { get; set; }
        public string dpfm_type { get; set; }
        public decimal return_rate { get; set; }
        public decimal source_price { get; set; }
        /// <summary>
        /// Compared with "1" to mark a trial plan.
        /// </summary>
        public string demo_flag { get; set; }
        public string memo { get; set; }
        public decimal limit_consume { get; set; }
        public decimal consume_rate { get; set; }
        /// <summary>
        /// "0" clears check_flag and check_items on the entity.
        /// </summary>
        public string spec_flag { get; set; }
        public string check_flag { get; set; }
        public string check_items { get; set; }
        /// <summary>
        /// When set, adds a new-purchase coupon line using new_date and new_cert_name.
        /// </summary>
        public bool new_flag { get; set; }
        public bool integralFlag { get; set; }
        public bool discountFlag1 { get; set; }
        public bool discountFlag2 { get; set; }
        public bool discountFlag3 { get; set; }
        /// <summary>
        /// Zero or less means the coupon is given immediately; otherwise it is a count of days.
        /// </summary>
        public int new_date { get; set; }
        public string new_cert_no { get; set; }
        public string new_cert_name { get; set; }
        /// <summary>
        /// When set, adds a monthly coupon line using static_date and static_cert_name.
        /// </summary>
        public bool static_flag { get; set; }
        public int static_date { get; set; }
        public string static_cert_no { get; set; }
        public string static_cert_name { get; set; }
        /// <summary>
        /// When set, adds a new-purchase coupon bag line, with the same delay rule as new_date.
        /// </summary>
        public bool new_bag_flag { get; set; }
        public int new_bag_date { get; set; }
        public string new_certbag_no { get; set; }
        public string new_certbag_name { get; set; }
        /// <summary>
        /// When set, adds a monthly coupon bag line using static_bag_date.
        /// </summary>
        public bool static_bag_flag { get; set; }
        public int static_bag_date { get; set; }
        public string static_certbag_no { get; set; }
        public string static_certbag_name { get; set; }
        /// <summary>
        /// Display name used only in the memo; the entity stores vip_type.
        /// </summary>
        public string vip_type_name { get; set; }
        public decimal new_flow_id { get; set; }
        public decimal static_flow_id { get; set; }
        public decimal new_bag_flow_id { get; set; }
        public decimal static_bag_flow_id { get; set; }
        public string new_cert_type { get; set; }
        public string static_cert_type { get; set; }
        public string new_certbag_type { get; set; }
        public string static_certbag_type { get; set; }
        /// <summary>
        /// 固定积分翻倍
        /// </summary>
        public decimal static_integral_id { get; set; }
        /// <summary>
        /// 会员折扣基础上进行折扣促销
        /// </summary>
        public decimal static_discount1_id { get; set; }
        /// <summary>
        /// 会员价基础上进行折扣促销
        /// </summary>
        public decimal static_discount2_id { get; set; }
        /// <summary>
        /// PLUS价基础上进行折扣促销
        /// </summary>
        public decimal static_discount3_id { get; set; }
        /// <summary>
        /// Points multiplier printed in the memo when integralFlag is set.
        /// </summary>
        public decimal? integral { get; set; }

        /// <summary>
        /// 升级卡类型
        /// </summary>
        public string upgrade_cardtype { get; set; }

        /// <summary>
        /// 升级卡类型名称
        /// </summary>
        public string upgrade_cardtype_name { get; set; }
        /// <summary>
        /// Per-goods rows of the plan.
        /// </summary>
        public List<PlusVipPlanForGoodsDTO> detailsForGoods { get; set; }


    }

    /// <summary>
    /// Lighter row shape for plan lists, sorted by plus_no by default.
    /// </summary>
    public class PlusVipPlanListDTO : BaseEntityDTO
    {
        public decimal flow_id { get; set; }
        public string plus_no { get; set; }
        public string plus_name { get; set; }
        public decimal sale_price { get; set; }
        public int valid_days { get; set; }
        public string vip_type { get; set; }
        public bool new_flag { get; set; }
        public bool static_flag { get; set; }
        public string demo_flag { get; set; }
        public string memo { get; set; }
        /// <summary>
        /// Appears only in the list shape, not in the detail DTO.
        /// </summary>
        public string stop_flag { get; set; }
    }

    /// <summary>
    /// 赠送优惠券
    /// </summary>
    public class PlusVipPlanGiftDTO : BaseEntityDTO
    {
        /// <summary>
        /// Coupon identifier, name and optional amount for gift selection.
        /// </summary>
        public string cert_code { get; set; }
        public string cert_name { get; set; }
        public decimal? cert_amt { get; set; }
        /// <summary>
        /// 优惠券类型
        /// </summary>
        public string cert_type { get; set; }
    }

    /// <summary>
    /// One goods row of a plan. send_num is nullable, so a row may carry no quantity.
    /// </summary>
    public class PlusVipPlanForGoodsDTO:BaseEntityDTO
    {
        public decimal flow_id { get; set; }
        public string item_no { get; set; }
        public string item_subno { get; set; }
        public string item_name { get; set; }
        public int? send_num { get; set; }
    }
}
