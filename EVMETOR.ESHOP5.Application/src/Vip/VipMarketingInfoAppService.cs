/*
 * Maps a normal card marketing-settings entity to its DTO and checks a DTO before saving.
 * Conversion copies the scalar settings for the new-card, birthday and recommendation sections,
 * then fills one gift list per section. It does this by calling QueryNormalCertList with the card
 * type and the section key "new", "birth" or "recom". Validation looks only at sections whose
 * gift-cert flag equals "1". It passes each section's list and a display label to doValidateGift,
 * and returns false at the first failure, leaving the message in error.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class VipMarketingInfoAppService : BaseAppService
    {
        private ISysSettingService _sysSetSrv;
        private IOperGrantService _operGrant;
        public VipMarketingInfoAppService()
        {
            _sysSetSrv = new SysSettingService();
            _operGrant = new OperGrantService();
        }

        /// <summary>
        /// 实体T_VIP_NORMAL_MARKETINGSET转为Dto
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        private VipNormalMarketingsetDTO ConvertEntityToDTO(t_vip_normal_marketingset entity)
        {
            // Field-by-field copy: a property added to the entity stays out of the DTO until a
            // line is added here.
            VipNormalMarketingsetDTO dto = new VipNormalMarketingsetDTO();
            dto.card_type = entity.card_type;
            dto.New_chk_giftcert = entity.New_chk_giftcert;
            dto.New_chk_amt = entity.New_chk_amt;
            dto.New_amt = entity.New_amt;
            dto.New_chk_acc = entity.New_chk_acc;
            dto.New_acc_num = entity.New_acc_num;
            dto.Birth_send_day = entity.Birth_send_day;
            dto.Birth_chk_giftcert = entity.Birth_chk_giftcert;
            dto.Birth_chk_amt = entity.Birth_chk_amt;
            dto.Birth_amt = entity.Birth_amt;
            dto.Birth_chk_acc = entity.Birth_chk_acc;
            dto.Birth_acc_num = entity.Birth_acc_num;
            dto.Recom_chk_giftcert = entity.Recom_chk_giftcert;
            dto.Recom_chk_amt = entity.Recom_chk_amt;
            dto.Recom_amt = entity.Recom_amt;
            dto.Recom_chk_acc = entity.Recom_chk_acc;
            dto.Recom_acc_num = entity.Recom_acc_num;
            dto.Oper_date = entity.Oper_date;
            dto.Oper_id = entity.Oper_id;
            dto.New_gift_type = new List<VipNormalCertDTO>();
            // The gift lists are loaded from the stored certificates by card type, so each
            // conversion runs three lookups.
            dto.New_gift_type = QueryNormalCertList(dto.card_type, "new");
            dto.Birth_gift_type = new List<VipNormalCertDTO>();
            dto.Birth_gift_type = QueryNormalCertList(dto.card_type, "birth");
            dto.Recom_gift_type = new List<VipNormalCertDTO>();
            dto.Recom_gift_type = QueryNormalCertList(dto.card_type, "recom");
            return dto;
        }


        /// <summary>
        /// 保存普通会员卡营销设置验证
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        private bool ValidateBeforeSaveNormalSett(VipNormalMarketingsetDTO dto, ref string error)
        {
            //验证新办卡赠送卡券
            if (dto.New_chk_giftcert == "1")
            {
                List<VipNormalCertDTO> new_gifts = dto.New_gift_type;
                // The label names the section, so the message put in error says which section
                // failed.
                if (!doValidateGift(new_gifts,"新办会员卡", ref error))
                {
                    return false;
                }
            }
            //验证生日赠送卡券
            if (dto.Birth_chk_giftcert == "1")
            {
                List<VipNormalCertDTO> birth_gifts = dto.Birth_gift_type;
                if (!doValidateGift(birth_gifts, "会员生日",ref error))
                {
                    return false;
                }
            }
            //验证推荐奖励赠送卡券
            if (dto.Recom_chk_giftcert == "1")
            {
                List<VipNormalCertDTO> recome_gifts = dto.Recom_gift_type;
                if (!doValidateGift(recome_gifts, "会员推荐奖励",ref error))
                {
                    return false;
                }
            }
            // Reached only when every flagged section passed; unflagged sections are never
            // checked.
            return true;
        }

    }
}
