using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptDayProfitAnalysisItemGridColumnCtrl : BaseGridColumnCtrl
    {
		/// <summary>
		/// The base rules run first, and the price columns are appended afterwards according to the
		/// operator's price rights. Without a matching right a column is never added, though the
		/// query still returns its value.
		/// </summary>
		public override void DealColumnsWithOperRights( string operId , List<t_sys_grid_column_setting> cols )
		{
			base.DealColumnsWithOperRights( operId , cols );
			var oSrv = new OperGrantService();
			// orderIndex 17 to 19 keeps the sale, purchase and archive sale price columns in that
			// order.
			var PriceSale = new t_sys_grid_column_setting
			{
				flag = "RptDayProfitAnalysisItem" ,
				field = "avg_sale_price" ,
				title = "售价" ,
				width = 80 ,
				align = "left" ,
				halign = "center" ,
				formatter = "amount" ,
				editor = "" ,
				sortable = "" ,
				hidden = "0" ,
				checkbox = "" ,
				isPrint = "1" ,
				styler = "" ,
				orderIndex = 17 ,
				operId = ""
			};
			var PricePur = new t_sys_grid_column_setting
			{
				flag = "RptDayProfitAnalysisItem" ,
				field = "price" ,
				title = "进价" ,
				width = 80 ,
				align = "left" ,
				halign = "center" ,
				formatter = "amount" ,
				editor = "" ,
				sortable = "" ,
				hidden = "0" ,
				checkbox = "" ,
				isPrint = "1" ,
				styler = "" ,
				orderIndex = 18 ,
				operId = ""
			};
			var PriceShelfSale = new t_sys_grid_column_setting
			{
				flag = "RptDayProfitAnalysisItem" ,
				field = "sale_price" ,
				title = "档案售价" ,
				width = 80 ,
				align = "left" ,
				halign = "center" ,
				formatter = "amount" ,
				editor = "" ,
				sortable = "" ,
				hidden = "0" ,
				checkbox = "" ,
				isPrint = "1" ,
				styler = "" ,
				orderIndex = 19 ,
				operId = ""
			};
			var myPriceRights = oSrv.GetPriceRights( operId );
			// All adds every price column. Sale and Pur each add only their own columns, and
			// together they add all three.
			if (myPriceRights.Contains( PriceGrantType.All ))
			{
				cols.Add( PriceSale );
				cols.Add( PricePur );
				cols.Add( PriceShelfSale );
			}
			else
			{
				if (myPriceRights.Contains( PriceGrantType.Sale ))
				{
					cols.Add( PriceSale );
					cols.Add( PriceShelfSale );
				}
				if (myPriceRights.Contains( PriceGrantType.Pur ))
				{
					cols.Add( PricePur );
				}
			}
		}
    }
}
