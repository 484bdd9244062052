namespace EVMETOR.ESHOP5.Domain.Stm.Contract
{
    /// <summary>
    /// CR 单据参数
    /// </summary>
    public interface ICRSetting
    {
        bool YPOneRef();
        bool CRRepeatItemAllowed();
        bool CRShowStandard();
        bool CRCheckBarcode();
        bool CRBracodeDefaultZero();
    }

    /// <summary>
    /// JO 单据参数
    /// </summary>
    public interface IJOSetting
    {
    }

    /// <summary>
    /// IO 单据参数
    /// </summary>
    public interface IIOSetting
    {
    }

    /// <summary>
    /// OO 单据参数
    /// </summary>
    public interface IOOSetting
    {
    }

    /// <summary>
    /// YP 单据参数
    /// </summary>
    public interface IYPSetting
    {
    }

    /// <summary>
    /// CS 单据参数
    /// </summary>
    public interface ICSSetting
    {
    }

    /// <summary>
    /// DC 单据参数
    /// </summary>
    public interface IDCSetting
    {
    }

    /// <summary>
    /// PD 单据参数
    /// </summary>
    public interface IPDSetting
    {
    }
}
