/*
 * Supplies the small predicates, selectors and converters that CommonAppService works with. The
 * predicates test a data right's type, whether a branch number is four characters long, and
 * whether a supplier passes two supplier-service checks. The converters turn item-class entities,
 * JSON objects and barcode-scan results into DTOs.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        static bool IsDataRightTypeB(EVMETOR.ESHOP5.Domain.Admin.Contract.DataRight e)
        {
            return e.dataRightType == Domain.Admin.Contract.DataRightType.B;
        }

        ItemClassDTO ConvertItemClass(Entity.t_bd_item_cls b)
        {
            return Convert(b);
        }

        static Pur.POItemDTO ToPOItem(JObject i)
        {
            // Newtonsoft maps JSON properties onto POItemDTO members by name, and by default it
            // ignores JSON properties that have no matching member.
            return (i as JToken).ToObject<Pur.POItemDTO>();
        }

        static bool IsDataRightTypeC(EVMETOR.ESHOP5.Domain.Admin.Contract.DataRight e)
        {
            return e.dataRightType == Domain.Admin.Contract.DataRightType.C;
        }

        static bool IsFourDigitBranch(Entity.t_bd_branch_info p)
        {
            // Counts characters, not digits: "0001" and "AB12" both pass, while "00011" fails. A
            // null branch_no throws here.
            return p.branch_no.Length == 4;
        }

        static string GetBranchNo(Entity.t_bd_branch_info p)
        {
            return p.branch_no;
        }

        static bool IsFourDigitBranchNo(Entity.t_bd_branch_info p)
        {
            return p.branch_no.Length == 4;
        }

        static string SelectBranchNo(Entity.t_bd_branch_info p)
        {
            return p.branch_no;
        }

        bool IsOrdinarySupplier(Entity.t_bd_supcust_info e)
        {
            // A supplier qualifies only when both _supSrv checks return false.
            return !_supSrv.CheckIsJointVenture(e) && !_supSrv.CheckIsFrozenBussiness(e);
        }

        static MItemDTO ToMItem(ItemBarcodeScanDTO i)
        {
            // Only these thirteen fields are copied, so any other MItemDTO members keep their
            // default values.
            return new MItemDTO()
            {
                item_no = i.item_no,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                sale_price = i.sale_price,
                product_area = i.product_area,
                price = i.price,
                package_ratio = i.package_ratio,
                purchase_spec = i.purchase_spec,
                stock_type = i.stock_type,
                purchase_tax = i.purchase_tax
            };
        }

        static string GetItemNo(MItemDTO t)
        {
            return t.item_no;
        }
    }
}
