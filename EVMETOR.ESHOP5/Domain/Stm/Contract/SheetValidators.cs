using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// CR 单据校验
    /// </summary>
    public interface ICRValidator : ISheetValidator<t_im_check_master, t_im_check_detail>
    {
        /// <summary>单据(param["sheetNo"])是否还可以批量录入明细：已审核的单据不能录入</summary>
        bool ValidateBeforeBatchInputDetails(Dictionary<string, object> param, ref string msg);
    }

    /// <summary>
    /// CS 单据校验
    /// </summary>
    public interface ICSValidator : ISheetValidator<t_im_comb_split_master, t_im_comb_split_detail>
    {
    }

    /// <summary>
    /// DC 单据校验
    /// </summary>
    public interface IDCValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// IO 单据校验
    /// </summary>
    public interface IIOValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// JO 单据校验
    /// </summary>
    public interface IJOValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// OO 单据校验
    /// </summary>
    public interface IOOValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// PC 单据校验
    /// </summary>
    public interface IPCValidator : ISheetValidator<t_pc_price_flow_master, t_pc_price_flow_detail>
    {
    }

    /// <summary>
    /// PD 单据校验
    /// </summary>
    public interface IPDValidator : ISheetValidator<t_im_check_init, t_im_check_sum>
    {
    }

    /// <summary>
    /// YP 单据校验
    /// </summary>
    public interface IYPValidator : ISheetValidator<t_im_checkrecord_master, t_im_checkrecord_detail>
    {
    }
}
