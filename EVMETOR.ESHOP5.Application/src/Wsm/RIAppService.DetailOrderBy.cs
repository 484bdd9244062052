/*
 * Maps a sort-key string to a selector for ordering warehouse sheet detail rows, in two forms: an
 * expression tree over the t_wm_sheet_detail entity, for a query the data provider translates, and
 * a plain delegate over RIDetailDTO, for sorting objects already in memory. Both methods first
 * take the base class's selector and replace it only when the key matches one of their cases. The
 * two key sets differ, so a key such as "sale_amt" overrides only the DTO sort and leaves the
 * entity sort with whatever the base returns.
 */
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using t_sys_customer = EVMETOR.ISHOP4.MODEL.t_sys_customer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Wsm{
    /// <summary>    
    /// 实体的应用层接口实现
    /// </summary>
    public partial class RIAppService : BaseFSBusinessAppService<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// 创建OrderBy表达式
        /// </summary>
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Starting from the base result means any key not listed below, including null, is
            // returned exactly as the base built it, since a null string matches no case.
            Expression<Func<t_wm_sheet_detail, object>> orderByExpression = base.CreateDetailOrderByExpression(order);
            // Keys match exactly and case-sensitively, so "Order_Qty" falls through to the base
            // selector.
            switch (order)
            {
                case "orgi_price":
                    // The column is wrapped in a one-member anonymous object rather than returned
                    // directly. If the column is a value type, returning it as object would add a
                    // boxing conversion, which LINQ to Entities cannot translate when ordering; a
                    // new-object projection avoids that cast. The ordering then follows the single
                    // member AA.
                    orderByExpression = u => new { AA = u.orgi_price };
                    break;
                case "valid_price":
                    orderByExpression = u => new { AA = u.valid_price };
                    break;
                case "order_qty":
                    orderByExpression = u => new { AA = u.order_qty };
                    break;
                case "large_qty":
                    orderByExpression = u => new { AA = u.large_qty };
                    break;
                case "tax":
                    orderByExpression = u => new { AA = u.tax };
                    break;
                case "cost_price":
                    orderByExpression = u => new { AA = u.cost_price };
                    break;
                case "send_qty":
                    orderByExpression = u => new { AA = u.send_qty };
                    break;
                case "sale_price":
                    orderByExpression = u => new { AA = u.sale_price };
                    break;
                case "num1":
                    orderByExpression = u => new { AA = u.num1 };
                    break;
                case "come_num":
                    orderByExpression = u => new { AA = u.come_num };
                    break;
                case "produce_date":
                    orderByExpression = u => new { AA = u.produce_date };
                    break;
                case "valid_date":
                    orderByExpression = u => new { AA = u.valid_date };
                    break;

            }
            // Holds either one of the overrides above or the unchanged base selector.
            return orderByExpression;
        }

        /// <summary>
        /// Builds an in-memory ordering key for DTO lists, so no expression tree or anonymous
        /// wrapper is needed here.
        /// </summary>
        protected override Func<RIDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // As in the entity version, the base selector is the fallback for any key, or null
            // key, that no case below names.
            Func<RIDetailDTO, object> orderByExpression = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    // The property is returned as object, boxing value types. Under
                    // Enumerable.OrderBy the keys are compared through Comparer<object>.Default,
                    // which sorts null keys first and relies on the boxed values being
                    // IComparable.
                    orderByExpression = era => era.sale_price;
                    break;
                case "valid_price":
                    orderByExpression = era => era.valid_price;
                    break;
                case "sale_amt":
                    orderByExpression = era => era.sale_amt;
                    break;
                case "send_qty":
                    orderByExpression = era => era.send_qty;
                    break;
                case "send_amt":
                    orderByExpression = era => era.send_amt;
                    break;
                case "stock_type":
                    orderByExpression = era => era.stock_type;
                    break;
                case "item_barcode":
                    orderByExpression = era => era.item_barcode;
                    break;
                case "num1":
                    orderByExpression = era => era.num1;
                    break;
                case "total_qty":
                    orderByExpression = era => era.total_qty;
                    break;
                case "orgi_price":
                    orderByExpression = era => era.orgi_price;
                    break;
                case "orgi_amt":
                    orderByExpression = era => era.orgi_amt;
                    break;
                case "item_clsno":
                    orderByExpression = era => era.item_clsno;
                    break;
                case "item_clsname":
                    orderByExpression = era => era.item_clsname;
                    break;
                case "item_brand":
                    orderByExpression = era => era.item_brand;
                    break;
                case "item_brandname":
                    orderByExpression = era => era.item_brandname;
                    break;
                case "main_supcust":
                    orderByExpression = era => era.main_supcust;
                    break;
                case "product_area":
                    orderByExpression = era => era.product_area;
                    break;
                case "produce_date":
                    orderByExpression = era => era.produce_date;
                    break;
                case "valid_date":
                    orderByExpression = era => era.valid_date;
                    break;
                case "base_price":
                    orderByExpression = era => era.base_price;
                    break;
                case "valid_days":
                    orderByExpression = era => era.valid_days;
                    break;
                case "place_no":
                    orderByExpression = era => era.place_no;
                    break;
                case "place_name":
                    orderByExpression = era => era.place_name;
                    break;
                case "package_ratio":
                    orderByExpression = era => era.package_ratio;
                    break;
            }
            // Returns either one of the listed property selectors or the base delegate unchanged.
            return orderByExpression;

        }

    }
}
