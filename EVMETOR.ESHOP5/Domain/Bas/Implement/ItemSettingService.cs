using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Bas.Implement
{
    /// <summary>
    /// 商品档案参数：自定义属性启用时 propName 返回其名称
    /// </summary>
    public class ItemSettingService : BaseSetting, IItemSettingService
    {
        public bool UseProp1(ref string propName)
        {
            return UseProp(1, ref propName);
        }

        public bool UseProp2(ref string propName)
        {
            return UseProp(2, ref propName);
        }

        public bool UseProp3(ref string propName)
        {
            return UseProp(3, ref propName);
        }

        public bool UseProp4(ref string propName)
        {
            return UseProp(4, ref propName);
        }

        public bool UseProp5(ref string propName)
        {
            return UseProp(5, ref propName);
        }

        public bool UseProp6(ref string propName)
        {
            return UseProp(6, ref propName);
        }

        private bool UseProp(int index, ref string propName)
        {
            string name = Text("item_pro_code" + index, "0");
            if (string.IsNullOrEmpty(name) || name == "0")
            {
                return false;
            }
            propName = name;
            return true;
        }
    }
}
