using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// CR 单据校验
    /// </summary>
    public class CRValidator : BaseSheetValidator<t_im_check_master, t_im_check_detail>, ICRValidator
    {
        public bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, ref string msg)
        {
            object value;
            string sheetNo = param != null && param.TryGetValue("sheetNo", out value) && value != null ? value.ToString().Trim() : string.Empty;
            if (sheetNo.Length == 0)
            {
                return true;
            }
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                if (rep.t_im_check_master.Any(m => m.sheet_no == sheetNo && m.approve_flag == ApproveFlag.Approved))
                {
                    msg = string.Format("单据[{0}]已审核，不能录入明细", sheetNo);
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// CS 单据校验
    /// </summary>
    public class CSValidator : BaseSheetValidator<t_im_comb_split_master, t_im_comb_split_detail>, ICSValidator
    {
    }

    /// <summary>
    /// DC 单据校验
    /// </summary>
    public class DCValidator : BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, IDCValidator
    {
    }

    /// <summary>
    /// IO 单据校验
    /// </summary>
    public class IOValidator : BaseFSBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, IIOValidator
    {
    }

    /// <summary>
    /// JO 单据校验
    /// </summary>
    public class JOValidator : BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, IJOValidator
    {
    }

    /// <summary>
    /// JO 单据(POS 端)校验
    /// </summary>
    public class JOValidatorForPos : JOValidator
    {
    }

    /// <summary>
    /// OO 单据校验
    /// </summary>
    public class OOValidator : BaseFSBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, IOOValidator
    {
    }

    /// <summary>
    /// PC 单据校验
    /// </summary>
    public class PCValidator : BaseBusinessValidator<t_pc_price_flow_master, t_pc_price_flow_detail>, IPCValidator
    {
    }

    /// <summary>
    /// PD 单据校验
    /// </summary>
    public class PDValidator : BaseSheetValidator<t_im_check_init, t_im_check_sum>, IPDValidator
    {
    }

    /// <summary>
    /// YP 单据校验
    /// </summary>
    public class YPValidator : BaseSheetValidator<t_im_checkrecord_master, t_im_checkrecord_detail>, IYPValidator
    {
    }
}
