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

        private IOperGrantService _grantSrv;
        #endregion
        #region 权限模块判断
        /// <summary>
        /// Returns false only when the user has no data rights. Otherwise the type defaults to
        /// Item, meaning all items, and stays Item if any Item right exists or no brand or class
        /// list is non-empty.
        /// </summary>
        protected bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.Item;
            grantData = string.Empty;

            List<DataRight> listData = _grantSrv.GetDataRights(operId);
            if (!listData.Any())
            {
                return false;
            }

            if (!listData.Any(e => e.dataRightType == DataRightType.Item))
            {
                // When several brand or class rights have lists, the last one in the list wins,
                // because each match overwrites type and grantData.
                foreach (DataRight data in listData)
                {
                    //存在品牌数据权限
                    if (data.dataRightType == DataRightType.BrandType && data.typeList.Count > 0)
                    {
                        type = DataRightType.BrandType;
                        // Each code is quoted and comma-joined, for example A and B become
                        // 'A','B'.
                        var typeFormat = data.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                        grantData = string.Join(",", typeFormat);
                    }

                    //存在类别数据权限
                    if (data.dataRightType == DataRightType.ClassifyType && data.typeList.Count > 0)
                    {
                        type = DataRightType.ClassifyType;
                        var typeFormat = data.typeList.Select(e => string.Format("'{0}'", e)).ToList();
                        grantData = string.Join(",", typeFormat);
                    }
                }
            }

            return true;
        }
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
