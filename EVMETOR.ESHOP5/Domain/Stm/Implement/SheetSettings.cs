using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Stm.Implement
{
    /// <summary>
    /// CR 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class CRSetting : BaseSetting, ICRSetting
    {
        public bool YPOneRef()
        {
            return Flag("cr_yp_one_ref");
        }

        public bool CRRepeatItemAllowed()
        {
            return Flag("cr_repeat_item_allowed");
        }

        public bool CRShowStandard()
        {
            return Flag("cr_show_standard");
        }

        public bool CRCheckBarcode()
        {
            return Flag("cr_check_barcode");
        }

        public bool CRBracodeDefaultZero()
        {
            return Flag("cr_bracode_default_zero");
        }
    }

    /// <summary>
    /// JO 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class JOSetting : BaseSetting, IJOSetting
    {
    }

    /// <summary>
    /// IO 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class IOSetting : BaseSetting, IIOSetting
    {
    }

    /// <summary>
    /// OO 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class OOSetting : BaseSetting, IOOSetting
    {
    }

    /// <summary>
    /// YP 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class YPSetting : BaseSetting, IYPSetting
    {
    }

    /// <summary>
    /// CS 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class CSSetting : BaseSetting, ICSSetting
    {
    }

    /// <summary>
    /// DC 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class DCSetting : BaseSetting, IDCSetting
    {
    }

    /// <summary>
    /// PD 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class PDSetting : BaseSetting, IPDSetting
    {
    }
}
