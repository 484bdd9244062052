/*
 * Imports price-adjustment sheet detail lines from an Excel or text file and builds the sheet's
 * master entity for saving. GetImportColumns lists a file's header names so the caller can build
 * column maps, and GetImportData then reads the rows and collects the item codes from the column
 * mapped to item_no. In sub-code mode it first drops duplicates and swaps each unique sub-code for
 * its item number. It then loads details through LoadDetails, finds each detail's source row, and
 * returns copies filled with the mapped values. CreateUpdateMaster copies the header fields into a
 * t_pc_price_flow_master with fixed type and flag values.
 */
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Core.Cache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using EVMETOR.ESHOP5.Common;
using Quartz;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 价格调整 单管理应用服务
    /// </summary>
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        /// <summary>
        /// Created in the parameterless constructor, so each service instance has its own
        /// sheet-number, setting and grant service objects.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        protected ISysSettingService _sysSetSrv;
        private IOperGrantService _grantSrv;

        public PXAppService()
            : base(new PXValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            _grantSrv = new OperGrantService();
        }

        /// <summary>
        /// The constructor passes a PXValidator to the base class, and this property casts it back;
        /// the cast throws InvalidCastException if the stored validator does not implement
        /// IPXValidator.
        /// </summary>
        protected virtual IPXValidator Validator
        {
            get { return (IPXValidator)this.SheetValidator; }
        }

        #region Excel导入

        /// <summary>
        /// 导入商品（从excel/txt导入）
        /// 1、列映射
        /// 1.1默认条码列映射到货品编码
        /// 2、商品去重
        /// </summary>
        /// <param name="filePath">导入文件path</param>
        /// <param name="columnMaps">导入列映射集合</param>
        /// <returns></returns>
        public List<PXDetailDTO> GetImportData(string filePath, bool hasColumnHeader, List<ImportColumnMap> columnMaps,
            string stockNo, Dictionary<string, object> dicQueryParams
            , string currentOperId, string currentBranchNo, out List<string> lstInvalidItemNo)
        {
            // Left empty and returned early when the file is missing, no item_no map exists,
            // sub-code conversion fails, or no details load.
            var ret = new List<PXDetailDTO>();
            lstInvalidItemNo = new List<string>();

            if (!File.Exists(filePath)) return ret;
            DataTable dt = null;
            // Path.GetExtension keeps the dot and the comparison is case-sensitive, so ".XLSX"
            // leaves dt null and the import fails with the exception below.
            var ext = Path.GetExtension(filePath);
            if (ext == ".xls" || ext == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (ext == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            // An unsupported extension and an empty sheet both end here with an exception, not
            // with an empty result.
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何数据！");
            }

            // Any other key value switches to sub-code mode, and the value is then also used as a
            // DataTable column name.
            string primaryKey = "item_no";//默认用编码
            if (dicQueryParams.ContainsKey("primaryKey") && dicQueryParams["primaryKey"] != null)
            {
                primaryKey = SIConverter.TryStr(dicQueryParams["primaryKey"]);
            }

            // Without a map whose dest is item_no there is no code column to read, so nothing is
            // imported.
            var mapItemNo = columnMaps.FirstOrDefault(m => m.dest == "item_no");

            if (mapItemNo == null) return ret;

            List<string> lstItemNo;
            var sourceItemNoCol = mapItemNo.source;//表格中的编码列名
            // One string per row, blanks included, in row order.
            lstItemNo = dt.AsEnumerable().Select(r => SIConverter.TryStr(r[sourceItemNoCol])).ToList<string>();

            //【子编码查询】将数据集中的子编码map到货品编码
            if (!primaryKey.Equals("item_no"))
            {
                //1、获取重复的商品
                //1.1找到导入数据集中重复的商品
                var duplicateQuery = lstItemNo
                    .GroupBy(s => s, s => s)
                    .SelectMany(grp => grp.Skip(1));//以列表中的商品集合为key分组，SelectMany方法把需要返回的string类型的集合归类成一个枚举类型，Skip方法忽略第一个相同集合

                var duplicateItems = duplicateQuery.Distinct().ToList();//集合去重

                //1.2将重复的商品信息移除,并记录到lstInvalidItemNo(以便返回页面给出提示)
                if (duplicateItems != null && duplicateItems.Count > 0)
                {
                    lstInvalidItemNo = duplicateItems;

                    lstItemNo.RemoveAll(o => duplicateItems.Contains(o));

                    duplicateQuery = null;
                    duplicateItems = null;
                }

                //2、子编码查询
                List<string> lstItemSubNo = lstItemNo;
                lstItemNo = null;
                lstItemNo = new List<string>();

                //2.1子编码转成编码
                var items = convertItemSubno2ItemNo(lstItemSubNo);
                // The lookup returns one entry per matching item, so the counts differ when any
                // sub-code matches no item or several. For example, three sub-codes where one
                // belongs to two items give four entries, and the whole import returns empty.
                if (items == null || lstItemSubNo.Count != items.Count)//转换异常直接返回
                {
                    return ret;
                }

                //2.2 替换掉导入数据集中的子编码
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The sub-code list above came from the column mapped to item_no, but this
                    // step reads the column named by primaryKey.
                    var itemSubno = SIConverter.TryStr(dt.Rows[i][primaryKey]);

                    var result = items.Where(p => p.item_subno == itemSubno).ToList();

                    // Only a unique match is accepted; other rows keep their value and contribute
                    // no item number.
                    if (result != null && result.Count == 1)//匹配到单个货品
                    {
                        // Writing the item number back lets the row lookup further down find this
                        // row by item_no.
                        dt.Rows[i][primaryKey] = result[0].item_no;
                        lstItemNo.Add(result[0].item_no);//构造商品的详细信息
                    }
                }
            }

            // lstItemNo holds item numbers in both modes at this point.
            var details = LoadDetails(lstItemNo.ToArray(), stockNo);
            if (details.Count == 0) return ret;

            var stockList = getStockByItemAndBranch(details.Select(t => t.item_no).ToList<string>(), stockNo);
            details.ForEach(d =>
            {
                // Each loaded detail is marked Added before it is converted.
                d._state = DataRowState.Added;

                //查询物料档案
                InnerItemInfo item = ((InnerItemInfo)d.item_no.GetObjectByCache<InnerItemInfo>(CacheKeys.ITEM_INFO_KEY).Clone());
                // In item_no mode the mapped source column holds the codes; in sub-code mode the
                // primaryKey column now holds item numbers.
                var keyCol = primaryKey.Equals("item_no") ? sourceItemNoCol : primaryKey;
                // A row matches if its key cell equals the item's number, supplier code, size or
                // sub-code. The first matching row wins, and details with no matching row are
                // dropped.
                var importData = dt.AsEnumerable().Where(
                    r => item.item_no.Equals(r[keyCol]) ||
                    item.item_supcust.Equals(r[keyCol]) ||
                    item.item_size.Equals(r[keyCol]) ||
                    item.item_subno.Equals(r[keyCol]) 
                    ).FirstOrDefault();
                if (importData != null)
                {
                    ret.Add(Convert2TDetailDTO(d, columnMaps, importData));
                }
            });

            return ret;
        }

        /// <summary>
        /// 判断编码相关属性是否匹配，返回第一个匹配的detail dto
        /// 匹配顺序：编码，子编码，厂商编码，自拟编码
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected PXDetailDTO GetFirstItem1(string itemNo, List<PXDetailDTO> items)
        {
            // Both sides are trimmed, so " 123 " matches item_no "123". The fields are tried in
            // order item_no, item_subno, item_supcust, item_rem, and the first hit is returned.
            PXDetailDTO item = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (item != null)
            {
                return item;
            }

            item = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (item != null)
            {
                return item;
            }

            item = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (item != null)
            {
                return item;
            }

            item = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (item != null)
            {
                return item;
            }

            return null;
        }


        /// <summary>
        /// 导入行：复制商品明细，再按列映射填入导入文件中的值(映射到 item_no 的列与空值略过)
        /// </summary>
        protected PXDetailDTO Convert2TDetailDTO(PXDetailDTO item, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // The copy keeps the detail passed in unchanged.
            PXDetailDTO d = Convert2TDetailDTO(item);
            // Maps whose source column is absent from the file are skipped.
            foreach (ImportColumnMap map in columnMaps.Where(m => m.dest != "item_no" && importData.Table.Columns.Contains(m.source)))
            {
                var prop = typeof(PXDetailDTO).GetProperty(map.dest);
                string value = SIConverter.TryStr(importData[map.source]);
                // Blank cells and unknown or read-only properties are skipped, so the copied value
                // stays.
                if (prop == null || !prop.CanWrite || string.IsNullOrWhiteSpace(value))
                {
                    continue;
                }
                // Nullable targets such as decimal? convert to their underlying type. The
                // invariant culture makes "12.50" parse with a dot, and text that cannot be
                // converted throws, which ends the import.
                Type type = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                prop.SetValue(d, Convert.ChangeType(value.Trim(), type, System.Globalization.CultureInfo.InvariantCulture), null);
            }
            return d;
        }

        /// <summary>
        /// 子编码对应的商品(编号、子编码)，每个匹配的商品一条
        /// </summary>
        protected List<InnerItemInfo> convertItemSubno2ItemNo(List<string> itemSubnos)
        {
            // A sub-code shared by several items yields several entries, and an unknown sub-code
            // yields none; the caller relies on this to detect ambiguity.
            return Repository.t_bd_item_info.Where(i => itemSubnos.Contains(i.item_subno))
                .Select(i => new InnerItemInfo { item_no = i.item_no, item_subno = i.item_subno }).ToList();
        }

        protected PXDetailDTO Convert2TDetailDTO(PXDetailDTO item)
        {
            // Only the listed code and price fields are carried over; every other member, _state
            // included, starts at the new object's defaults.
            PXDetailDTO d = new PXDetailDTO();
            d.item_no = item.item_no;
            d.item_name = item.item_name;
            d.item_subno = item.item_subno;
            d.item_supcust = item.item_supcust;
            d.item_rem = item.item_rem;
            d.item_size = item.item_size;
            d.unit_no = item.unit_no;
            d.item_price = item.item_price;
            d.sale_price = item.sale_price;
            d.base_price = item.base_price;
            d.vip_price = item.vip_price;
            d.scheme_price = item.scheme_price;
            d.price = item.price;
            d.old_price = item.old_price;
            d.old_sale_price = item.old_sale_price;
            d.old_vip_price = item.old_vip_price;
            d.old_base_price = item.old_base_price;
            d.old_scheme_price = item.old_scheme_price;
            d.old_vip_price2 = item.old_vip_price2;
            d.vip_price2 = item.vip_price2;
            d.old_vip_price3 = item.old_vip_price3;
            d.vip_price3 = item.vip_price3;
            d.old_vip_price4 = item.old_vip_price4;
            d.vip_price4 = item.vip_price4;
            d.old_vip_price5 = item.old_vip_price5;
            d.vip_price5 = item.vip_price5;
            d.old_base_price1 = item.old_base_price1;
            d.base_price1 = item.base_price1;
            d.old_base_price2 = item.old_base_price2;
            d.base_price2 = item.base_price2;
            d.old_base_price3 = item.old_base_price3;
            d.base_price3 = item.base_price3;
            d.old_base_price4 = item.old_base_price4;
            d.base_price4 = item.base_price4;
            d.old_base_price5 = item.old_base_price5;
            d.base_price5 = item.base_price5;
            d.old_base_price6 = item.old_base_price6;
            d.base_price6 = item.base_price6;
            d.old_base_price7 = item.old_base_price7;
            d.base_price7 = item.base_price7;
            d.old_base_price8 = item.old_base_price8;
            d.base_price8 = item.base_price8;
            d.sale_min_price = item.sale_min_price;
            d.old_sale_min_price= item.old_sale_min_price;
            return d;
        }
        
        /// <summary>
        /// 刷新导入的detaildto
        /// </summary>
        /// <param name="d">要处理的货品业务数据</param>
        /// <param name="columnMaps">导入列映射</param>
        /// <param name="importData">货品原始导入数据</param>
        protected void RefreshImportDetailDTO(PXDetailDTO d, List<ImportColumnMap> columnMaps, DataRow importData)
        {
            // Only the five price destinations are applied, and maps to any other field are
            // ignored.
            foreach (var map in columnMaps)
            {
                switch (map.dest)
                {
                    case "base_price":
                        d.base_price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "vip_price":
                        d.vip_price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "sale_price":
                        d.sale_price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "scheme_price":
                        d.scheme_price = SIConverter.TryDec(importData[map.source]);
                        break;
                    case "price":
                        d.price = SIConverter.TryDec(importData[map.source]);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 加载excel/txt文件中的表头作为待映射的列集合
        /// </summary>
        /// <param name="filePath">文件地址</param>
        /// <param name="fileExtension">文件后缀</param>
        /// <returns>文件表头列</returns>
        public List<string> GetImportColumns(string filePath, string fileExtension, bool hasColumnHeader)
        {
            List<string> ret = new List<string>();
            // fileExtension is supplied by the caller and compared exactly as given, including the
            // dot.
            if (!File.Exists(filePath)) return ret;

            DataTable dt = null;
            if (fileExtension == ".xls" || fileExtension == ".xlsx")
            {
                dt = ExcelHelper.GetDataTable(filePath, hasColumnHeader);
            }
            else if (fileExtension == ".txt")
            {
                dt = TxtHelper.GetDatatable(filePath, hasColumnHeader);
            }
            if (dt == null || dt.Rows.Count == 0)
            {
                throw new ArgumentException("导入文件没有任何有效数据！");
            }

            // Names are returned in table column order; without a header row they are whatever
            // names the helper assigned.
            foreach (DataColumn c in dt.Columns)
            {
                ret.Add(c.ColumnName);
            }

            return ret;
        }

        #endregion

        protected override t_pc_price_flow_master CreateUpdateMaster(PXMasterDTO dto, string operId, string branchNo)
        {
            // The sheet number is taken from the DTO as supplied.
            string sheetNo = dto.sheet_no; //內碼

            var ent = new t_pc_price_flow_master();

            // Every master built here gets trans_no "PX" and valid_flag "0".
            ent.trans_no = "PX";
            ent.valid_flag = "0";
            // branch_flag records the operator's branch, while branch_no comes from the DTO's
            // branch_area.
            ent.branch_flag = branchNo;
            ent.sheet_no = sheetNo;
            ent.branch_no = dto.branch_area;
            // oper_date is the server's local time when the entity is built; valid_date is the
            // DTO's start_date.
            ent.oper_date = DateTime.Now;
            ent.branch_list = dto.branch_list;
            ent.price_list = dto.price_list;
            ent.oper_id = operId;
            ent.valid_date = dto.start_date;
            ent.time_stamp = dto.time_stamp;
            ent.memo = dto.memo;

            return ent;
        }
    }
}
