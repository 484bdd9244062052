namespace EVMETOR.ESHOP5.Domain.Bas.Contract
{
    /// <summary>
    /// 商品档案参数：自定义属性 pro_code1..6 的名称存放在系统参数 item_pro_code1..6 中，"0" 或未设置为不启用
    /// </summary>
    public interface IItemSettingService
    {
        bool UseProp1(ref string propName);
        bool UseProp2(ref string propName);
        bool UseProp3(ref string propName);
        bool UseProp4(ref string propName);
        bool UseProp5(ref string propName);
        bool UseProp6(ref string propName);
    }
}
