using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Data;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单相关服务
    /// </summary>
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
       
        #region 属性

        #endregion
        #region 权限模块判断
        #endregion

        #region 私有方法
        private string checkItemNo(string item_no ,string curOperId)
        {   //获取商品主供应商
            DataRightType type;
            string Data;

            bool price_data_grant = _sysSetSrv.GetSystemValByVarId("price_data_grant", null) == "1";
            bool validGrant = CheckDataGrant(curOperId, out type, out Data);

            // With the switch off, no supplier is returned at all.
            if (price_data_grant)
            {
                if (validGrant)
                {
                    // Undo the quoting done in CheckDataGrant to get the bare codes.
                    string[] grantBBData = Data.Split(',');
                    for (int i = 0; i < grantBBData.Length; i++)
                    {
                        grantBBData[i] = grantBBData[i].Replace("'", "");
                    }

                    // Only active items (status "1") are found, so an inactive or unknown item
                    // yields an empty string.
                    var model = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == item_no && p.status == "1");
                    if (type == DataRightType.BrandType)
                    {
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            if (model == null)
                                return string.Empty;
                            if (Array.IndexOf(grantBBData, model.item_brand) != -1)
                                return model.main_supcust;
                            else
                                return string.Empty;


                        }
                        else
                        {
                            if (model == null)
                                return string.Empty;
                            // When the switch is not "1", a brand grants access by its first two
                            // or first one characters, for example brand AB12 matches grant AB or
                            // A.
                            if (Array.IndexOf(grantBBData, model.item_brand.Substring(0, 2)) != -1 || Array.IndexOf(grantBBData, model.item_brand.Substring(0, 1)) != -1)
                                return model.main_supcust;
                            else
                                return string.Empty;

                        }

                    }
                    else if (type == DataRightType.ClassifyType)
                    {
                        if (model == null)
                            return string.Empty;

                        // Classes match the same way, for example class 0312 matches 03 or 0.
                        if (Array.IndexOf(grantBBData, model.item_clsno.Substring(0, 2).Trim()) != -1 || Array.IndexOf(grantBBData, model.item_clsno.Substring(0, 1)) != -1)
                            return model.main_supcust;
                        else
                            return string.Empty;
                    }
                    else if (type == DataRightType.Item)
                    {
                        if (model == null)
                            return string.Empty;
                        return model.main_supcust;
                    }

                }
                else
                {
                    return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
            return string.Empty;
        }
        #endregion
    }


}
