using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单商品的证照图片：表 t_bd_licence_info（单号、机构、商品、子码、证照图片的相对路径 licence）
    /// </summary>
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 单据中某商品（sheet_no、item_no）的证照；没有时 row 只带单号和商品。只有总部（tradeType 为 0）可删除
        /// </summary>
        public LicenceResponseDTO GetLicence(string tradeType, Dictionary<string, object> queryParams)
        {
            string sheetNo = queryParams["sheet_no"].TryStr(), itemNo = queryParams["item_no"].TryStr();
            PIDetailLicenceDTO row = Repository.Database.SqlQuery<PIDetailLicenceDTO>(
                @"select top(1) l.sheet_no,l.item_no,l.item_barcode,l.licence,i.item_subno,i.item_name,b.item_brandname from t_bd_licence_info l
                  inner join t_bd_item_info i on i.item_no = l.item_no left join t_bd_item_brand b on b.item_brand = i.item_brand
                  where l.sheet_no = @sheet_no and l.item_no = @item_no", LicenceParams(sheetNo, itemNo).ToArray()).FirstOrDefault()
                ?? new PIDetailLicenceDTO { sheet_no = sheetNo, item_no = itemNo };
            row.tradeType = tradeType;
            row.delete_flag = tradeType == "0" && !string.IsNullOrEmpty(row.licence) ? 1 : 0;
            return new LicenceResponseDTO { row = row };
        }

        /// <summary>
        /// 导入证照：上传的图片复制到 licenceDir（单号_商品.扩展名），记为该单据商品的证照（替换原有的）；
        /// strdistinct 为图片的相对路径
        /// </summary>
        public bool ImportLicence(string filePath, string fileExtension, string sheetNo, Dictionary<string, object> data, string operId, string branchNo,
            out int insertcount, out string strdistinct, string licenceDir, out string err)
        {
            string itemNo = data["item_no"].TryStr();
            string fileName = string.Format("{0}_{1}{2}", sheetNo, itemNo, fileExtension);
            Directory.CreateDirectory(licenceDir);
            File.Copy(filePath, Path.Combine(licenceDir, fileName), true);
            strdistinct = _exportDirName + "/Licence/" + fileName;
            List<SqlParameter> ps = LicenceParams(sheetNo, itemNo);
            ps.Add(new SqlParameter("@branch_no", branchNo ?? string.Empty));
            ps.Add(new SqlParameter("@item_barcode", data.ContainsKey("item_barcode") ? data["item_barcode"].TryStr() : string.Empty));
            ps.Add(new SqlParameter("@licence", strdistinct));
            Repository.Database.ExecuteSqlCommand("delete from t_bd_licence_info where sheet_no = @sheet_no and item_no = @item_no;"
                + " insert into t_bd_licence_info (sheet_no,branch_no,item_no,item_barcode,licence) values (@sheet_no,@branch_no,@item_no,@item_barcode,@licence)", ps.ToArray());
            insertcount = 1;
            err = string.Empty;
            return true;
        }

        /// <summary>删除单据中某商品（sheet_no、item_no）的证照，没有可删的返回 false</summary>
        public bool DeleteLicence(Dictionary<string, object> param, ref string msg, ref string err)
        {
            return Repository.Database.ExecuteSqlCommand("delete from t_bd_licence_info where sheet_no = @sheet_no and item_no = @item_no",
                LicenceParams(param["sheet_no"].TryStr(), param["item_no"].TryStr()).ToArray()) > 0;
        }

        private static List<SqlParameter> LicenceParams(string sheetNo, string itemNo)
        {
            return new List<SqlParameter> { new SqlParameter("@sheet_no", sheetNo), new SqlParameter("@item_no", itemNo) };
        }
    }
}
