using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// 单据校验：新增保存、修改保存、审核、终止前的校验，失败时 err 给出原因并返回 false
    /// </summary>
    public interface ISheetValidator<TMaster, TDetail>
        where TMaster : class
        where TDetail : class
    {
        bool ValidateBeforeNewSave(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null);
        bool ValidateBeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> updatedDetails, List<TDetail> deletedDetails, ref string err, FocusHelper focus = null);
        bool ValidateBeforeApprove(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null);
        bool ValidateBeforeStop(TMaster master, List<TDetail> details, ref string err);
    }

    /// <summary>
    /// 单据校验基类：新增保存、修改保存、审核、终止前的校验。
    /// 各单据的校验器从此派生并补充本单据的规则；校验失败时 err 给出原因并返回 false。
    /// </summary>
    public class BaseSheetValidator<TMaster, TDetail> : ISheetValidator<TMaster, TDetail>
        where TMaster : class
        where TDetail : class
    {
        /// <summary>
        /// 新增保存前校验：主表必须存在且至少有一条明细
        /// </summary>
        public virtual bool ValidateBeforeNewSave(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            return ValidateMaster(master, ref err) && ValidateDetails(details, ref err);
        }

        /// <summary>
        /// 修改保存前校验：主表必须存在，修改后至少保留一条明细
        /// </summary>
        public virtual bool ValidateBeforeUpdateSave(TMaster master, List<TDetail> details, List<TDetail> addedDetails,
            List<TDetail> updatedDetails, List<TDetail> deletedDetails, ref string err, FocusHelper focus = null)
        {
            if (!ValidateMaster(master, ref err))
            {
                return false;
            }
            // 明细为空时按增删后的条数判断
            if (details == null || details.Count == 0)
            {
                int count = (addedDetails == null ? 0 : addedDetails.Count) + (updatedDetails == null ? 0 : updatedDetails.Count);
                if (count == 0)
                {
                    err = "单据明细不能为空";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 审核前校验：单据必须存在且有明细
        /// </summary>
        public virtual bool ValidateBeforeApprove(TMaster master, List<TDetail> details, ref string err, FocusHelper focus = null)
        {
            return ValidateMaster(master, ref err) && ValidateDetails(details, ref err);
        }

        /// <summary>
        /// 终止前校验：单据必须存在
        /// </summary>
        public virtual bool ValidateBeforeStop(TMaster master, List<TDetail> details, ref string err)
        {
            return ValidateMaster(master, ref err);
        }

        protected virtual bool ValidateMaster(TMaster master, ref string err)
        {
            if (master == null)
            {
                err = "单据不存在";
                return false;
            }
            return true;
        }

        protected virtual bool ValidateDetails(List<TDetail> details, ref string err)
        {
            if (details == null || details.Count == 0)
            {
                err = "单据明细不能为空";
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// 业务单据的校验基类
    /// </summary>
    public class BaseBusinessValidator<TMaster, TDetail> : BaseSheetValidator<TMaster, TDetail>
        where TMaster : class
        where TDetail : class
    {
    }

    /// <summary>
    /// 进销存业务单据(采购、配送、批发等)的校验基类
    /// </summary>
    public class BaseFSBusinessValidator<TMaster, TDetail> : BaseBusinessValidator<TMaster, TDetail>
        where TMaster : class
        where TDetail : class
    {
    }
}
