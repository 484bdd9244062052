using System.ComponentModel.DataAnnotations;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 种类单单据
    /// </summary>
    public class ItemOrderDTO
    {
    }
    /// <summary>
    /// 货品项
    /// </summary>
    public class ItemItemDTO : BaseItemDTO
    {
    }

    /// <summary>
    /// 种类单主表
    /// </summary>
    public class ItemMasterDTO : BaseBusinessMasterDTO
    {
    }


    /// <summary>
    /// 种类单从表，即货品项
    /// </summary>
    public class ItemDetailDTO : BaseBusinessDetailDTO
    {

    }

    /// <summary>
    /// 种类单.CP单据
    /// </summary>
    public class CPOrderDTO
    {
    }
}
