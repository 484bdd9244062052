using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq.Expressions;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptStockQueryHorizontalService : BaseGridAppService
    {
        private IOperGrantService _grantSrv;
        protected ISysSettingService _sysSetSrv;
        private int _queryDayRange;
        public RptStockQueryHorizontalService()
        {
            _queryDayRange = base.SysSettingSrv.ReportQueryDayRange();
            _grantSrv = new OperGrantService();
            _sysSetSrv = new SysSettingService();
        }
        /// <summary>
        /// Returns two header rows: the fixed columns, then one column per distinct size found on
        /// item barcodes, ordered by sort_no and then size_id.
        /// </summary>
        public List<t_sys_grid_column_setting[]> GetColumns(string CurrentOperId)
        {
            List<t_sys_grid_column_setting> fixedCols = GetFixedColumns(CurrentOperId);
            string sizeSql = @"SELECT distinct barcode.size_id,isnull(size.size_name,'未定义') size_name,isnull(sort_no,0) sort_no
										FROM dbo.t_bd_item_barcode barcode
										left join t_bd_size_code size on barcode.size_id = size.size_id										
										order by isnull(sort_no,0) asc,barcode.size_id asc";
            var cols = new List<t_sys_grid_column_setting>();
            var dt = base.Repository.Database.SqlQueryForDatatable(sizeSql);
            // Finds the grouping header titled "尺码库存" with no field. If it is absent the index is
            // -1, and both the column indices and the colspan update below then fail.
            int caption_idex = fixedCols.FindIndex(c => string.IsNullOrEmpty(c.field) && c.title.Equals("尺码库存"));
            if (dt.Rows.Count > 0)
            {
                var IsZeroShowEmpty = ConfigManager.GetDBConfig<int>("RptQty_IsZero_ShowEmpty", 0) == 1;//是否0 换成空白

                var existCols = fixedCols.Select(c => c.field).ToList();
                // Size columns are numbered from the header's position, so field names are bc_N
                // with N starting at caption_idex.
                var index = caption_idex;
                foreach (DataRow row in dt.Select())
                {
                    // The column title is the size name, and sizes without a name show as "未定义".
                    // The DISTINCT covers size_id, so two ids sharing one name give two columns
                    // with the same title.
                    string sizeId = row["size_name"].ToString().Trim();  //尺码
                    string prex = "bc_"; //动态尺码查询列前缀
                    string pattern = @"price|sumamt|sale_price|saleprice|sumsaleamt|base_price|baseprice|sumbaseamt";//成本价、零售价、进货价字段特殊处理
                    // A size is skipped if its name matches an existing field or is a substring of
                    // the price pattern. Contains does a plain substring check, so a name like
                    // "price" or "sum" is dropped.
                    if (existCols.IndexOf(sizeId.ToLower()) == -1 && !pattern.Contains(sizeId))
                    {
                        var col = new t_sys_grid_column_setting
                            {
                                flag = "RptStockQueryHorizontal",
                                field = prex + index,
                                title = sizeId,
                                width = 49,
                                align = "right",
                                halign = "center",
                                formatter = IsZeroShowEmpty ? "qtyiszeroshowempty" : "qty",
                                editable = "0",
                                editor = "",
                                sortable = "0",
                                hidden = "0",
                                checkbox = "0",
                                isPrint = "1",
                                styler = "",
                                orderIndex = index,
                                operId = "alias"
                            };
                        // The index only advances for added columns, so bc_ numbering stays
                        // contiguous when sizes are skipped.
                        index = index + 1;
                        cols.Add(col);
                    }
                }
            }
            //更新尺码库存列头
            fixedCols[caption_idex].colspan = cols.Count;
            // The header spans exactly the generated size columns at 49 pixels each, e.g. 6 sizes
            // give colspan 6 and width 294. With no sizes it becomes 0.
            fixedCols[caption_idex].width = cols.Count * 49;
            //用于生成表结构
            return new List<t_sys_grid_column_setting[]>()
            {
                fixedCols.ToArray(),
                cols.ToArray()
            };
        }
    }
}
