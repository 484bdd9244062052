using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Hosting;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// 操作员权限服务。操作员 1001 为系统管理员，拥有全部权限。
    /// </summary>
    public class OperGrantService : IOperGrantService
    {
        /// <summary>系统管理员</summary>
        public const string AdminOperId = "1001";
        /// <summary>总部门店</summary>
        public const string HeadBranchNo = "0000";

        public List<PriceGrantType> GetPriceRights(string operId)
        {
            List<PriceGrantType> all = Enum.GetValues(typeof(PriceGrantType)).Cast<PriceGrantType>().Distinct().ToList();
            if (operId == AdminOperId)
            {
                return all;
            }
            string grant;
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                grant = rep.Database.SqlQuery<string>("select price_grant from t_sys_operator where oper_id=@oper_id",
                    new SqlParameter("@oper_id", operId ?? string.Empty)).FirstOrDefault();
            }
            // price_grant 按位存放：第 1 位进价，第 2 位成本毛利，第 3 位售价，第 4 位批发价，第 5 位会员价，第 6 位配送价
            List<PriceGrantType> rights = new List<PriceGrantType>();
            grant = (grant ?? string.Empty).Trim();
            for (int i = 0; i <= (int)PriceGrantType.DeliveryPrice && i < grant.Length; i++)
            {
                if (grant[i] == '1')
                {
                    rights.Add((PriceGrantType)i);
                }
            }
            // 一位也没有时答空表：调用方称 None 的是全部价格权限，不能拿来表示没有权限
            return rights.Count == (int)PriceGrantType.DeliveryPrice + 1 ? all : rights;
        }

        public virtual List<DataRight> GetDataRights(string operId)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                var grants = rep.t_sys_oper_data_grant
                    .Where(g => g.oper_id == operId && g.data_grant == "1")
                    .Select(g => new { g.data_type, g.data_no })
                    .ToList();
                List<DataRight> rights = new List<DataRight>();
                foreach (var group in grants.GroupBy(g => (g.data_type ?? string.Empty).Trim()))
                {
                    int type;
                    if (!int.TryParse(group.Key, out type))
                    {
                        continue;
                    }
                    rights.Add(new DataRight
                    {
                        dataRightType = (DataRightType)type,
                        typeList = group.Where(g => g.data_no != null).Select(g => g.data_no.Trim()).Distinct().ToList()
                    });
                }
                return rights;
            }
        }

        public bool CheckDataGrant(string operId, out DataRightType type, out string grantData)
        {
            type = DataRightType.All;
            grantData = string.Empty;
            List<DataRight> rights = GetDataRights(operId);
            if (rights.Count == 0)
            {
                return false;
            }
            // 有不限商品的权限时不限定；否则类别、品牌权限都有编码时以最后一类为准
            if (rights.Any(r => r.dataRightType == DataRightType.All))
            {
                return true;
            }
            foreach (DataRight r in rights.Where(r => (r.dataRightType == DataRightType.Class || r.dataRightType == DataRightType.Brand) && r.typeList.Count > 0))
            {
                type = r.dataRightType;
                grantData = string.Join(",", r.typeList.Select(e => "'" + e.Replace("'", "''") + "'"));
            }
            return true;
        }

        public bool SuperGrant_flag(string operId)
        {
            if (operId == AdminOperId)
            {
                return true;
            }
            t_sys_operator oper = GetOperator(operId);
            return oper != null && oper.contral_center == "1";
        }

        public bool HasStockRight(string operId)
        {
            if (operId == AdminOperId)
            {
                return true;
            }
            t_sys_operator oper = GetOperator(operId);
            return oper != null && oper.stock_flag == "1";
        }

        public bool HasOtherStockRight(string operId)
        {
            if (operId == AdminOperId)
            {
                return true;
            }
            t_sys_operator oper = GetOperator(operId);
            return oper != null && oper.other_stock_flag == "1";
        }

        public bool IsEx_branchHeader(string branchNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_branch_info.Any(b => b.branch_no == branchNo && b.trade_type == PublicConst.TRADE_TYPE_MODEL);
            }
        }

        public GrantBranch GetGrantBranch(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            return GetGrantBranch1(operId, loginBranchNo, isAreaOper, branchAreaNo, "-1");
        }

        /// <summary>
        /// 门店授权：管理员为全部门店；区域操作员在总部登录时为本区域门店，否则为登录门店；
        /// 在加盟总部登录时为该总部及其下属门店。type "0" 只取总部直属的非加盟门店，"1" 去掉加盟门店下属门店。
        /// 柜组("5")与仓库("6")类型的网点不在其中。
        /// </summary>
        public GrantBranch GetGrantBranch1(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo, string type = "-1")
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                string[] tradeTypes = { PublicConst.TRADE_TYPE_BR, "6" };
                GrantBranch result = new GrantBranch();
                IQueryable<t_bd_branch_info> query = rep.t_bd_branch_info.Where(t => !tradeTypes.Contains(t.trade_type));
                if (operId == AdminOperId)
                {
                    result.IsAllBranch = true;
                }
                else if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo))
                {
                    query = loginBranchNo == HeadBranchNo
                        ? FilterByType(rep, query.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim())), type)
                        : query.Where(t => t.branch_no == loginBranchNo);
                }
                else if (loginBranchNo != HeadBranchNo)
                {
                    query = FilterByHeader(rep, query, loginBranchNo);
                }
                else if (!(type == "0" && SuperGrant_flag(operId)))
                {
                    query = FilterByType(rep, query, type);
                }
                result.GrantBranchList = query.ToList();
                return result;
            }
        }

        /// <summary>
        /// 单据使用的门店授权：管理员为全部门店；区域操作员在总部登录时为本区域门店；其余为登录门店。
        /// 柜组("5")类型的网点不参与授权。
        /// </summary>
        public GrantBranch GetGrantBranchForSheet(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                GrantBranch result = new GrantBranch();
                IQueryable<t_bd_branch_info> query = rep.t_bd_branch_info.Where(t => t.trade_type != PublicConst.TRADE_TYPE_BR);
                if (operId == AdminOperId)
                {
                    result.IsAllBranch = true;
                }
                else if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo) && loginBranchNo == HeadBranchNo)
                {
                    query = query.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim()));
                }
                else
                {
                    query = query.Where(t => t.branch_no == loginBranchNo);
                }
                result.GrantBranchList = query.ToList();
                return result;
            }
        }

        /// <summary>
        /// 同 GetGrantBranchForSheet，另按登录门店的交易类型：加盟总部("1")可用其下属门店；
        /// 在总部登录时按 type 过滤(同 GetGrantBranch1)
        /// </summary>
        public GrantBranch GetGrantBranchForSheet1(string operId, string loginBranchNo, string tradeType, bool isAreaOper, string branchAreaNo, string type = "-1")
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                GrantBranch result = new GrantBranch();
                IQueryable<t_bd_branch_info> query = rep.t_bd_branch_info.Where(t => t.trade_type != PublicConst.TRADE_TYPE_BR);
                if (operId == AdminOperId)
                {
                    result.IsAllBranch = true;
                    query = FilterByType(rep, query, type);
                }
                else if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo) && loginBranchNo == HeadBranchNo)
                {
                    query = FilterByType(rep, query.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim())), type);
                }
                else if (loginBranchNo == HeadBranchNo)
                {
                    query = FilterByType(rep, query, type);
                }
                else if (tradeType == PublicConst.TRADE_TYPE_MODEL)
                {
                    query = query.Where(t => t.branch_no == loginBranchNo || (t.branch_header != HeadBranchNo && t.branch_header == loginBranchNo));
                }
                else
                {
                    query = query.Where(t => t.branch_no == loginBranchNo);
                }
                result.GrantBranchList = query.ToList();
                return result;
            }
        }

        public List<OperationRights> GetOperationRights(string operId, string tradeType)
        {
            return QueryOperationRights(null, operId);
        }

        public List<OperationRights> GetOperationRights(List<string> menuIds, string operId, string tradeType)
        {
            return QueryOperationRights(menuIds ?? new List<string>(), operId);
        }

        public OperationRights GetOperationRight(string menuId, string operId, string tradeType)
        {
            return QueryOperationRights(new List<string> { menuId }, operId).FirstOrDefault();
        }

        /// <summary>
        /// 菜单操作权限：操作员各角色(t_sys_oper_roles)在 t_sys_role_grant 中的授权合并，
        /// grant0 进入，grant1 新增修改，grant2 删除，grant3 审核，grant4 打印，grant5 导出，
        /// grant6 设置，grant7 改价，grant8 打印设置，grant9 终止。管理员拥有全部菜单的全部权限。
        /// </summary>
        private List<OperationRights> QueryOperationRights(List<string> menuIds, string operId)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            string menuFilter = string.Empty;
            if (menuIds != null)
            {
                if (menuIds.Count == 0)
                {
                    return new List<OperationRights>();
                }
                List<string> names = new List<string>();
                for (int i = 0; i < menuIds.Count; i++)
                {
                    names.Add("@menu" + i);
                    ps.Add(new SqlParameter("@menu" + i, menuIds[i] ?? string.Empty));
                }
                menuFilter = " and m.menu_id in (" + string.Join(",", names) + ")";
            }
            string sql;
            if (operId == AdminOperId)
            {
                sql = "select m.menu_id as menuId, m.menu_name as menuName, cast(1 as bit) as openGrant, cast(1 as bit) as editGrant,"
                    + " cast(1 as bit) as deleteGrant, cast(1 as bit) as approveGrant, cast(1 as bit) as printGrant, cast(1 as bit) as exportGrant,"
                    + " cast(1 as bit) as settingGrant, cast(1 as bit) as changePriceGrant, cast(1 as bit) as printSetGrant, cast(1 as bit) as stopSheet"
                    + " from t_sys_menu m where 1=1" + menuFilter + " order by m.menu_id";
            }
            else
            {
                sql = "select m.menu_id as menuId, max(m.menu_name) as menuName, cast(max(case when g.grant0='1' then 1 else 0 end) as bit) as openGrant,"
                    + " cast(max(case when g.grant1='1' then 1 else 0 end) as bit) as editGrant, cast(max(case when g.grant2='1' then 1 else 0 end) as bit) as deleteGrant,"
                    + " cast(max(case when g.grant3='1' then 1 else 0 end) as bit) as approveGrant, cast(max(case when g.grant4='1' then 1 else 0 end) as bit) as printGrant,"
                    + " cast(max(case when g.grant5='1' then 1 else 0 end) as bit) as exportGrant, cast(max(case when g.grant6='1' then 1 else 0 end) as bit) as settingGrant,"
                    + " cast(max(case when g.grant7='1' then 1 else 0 end) as bit) as changePriceGrant, cast(max(case when g.grant8='1' then 1 else 0 end) as bit) as printSetGrant,"
                    + " cast(max(case when g.grant9='1' then 1 else 0 end) as bit) as stopSheet"
                    + " from t_sys_menu m inner join t_sys_role_grant g on g.menu_id=m.menu_id"
                    + " inner join t_sys_oper_roles r on r.role_id=g.role_id"
                    + " where r.oper_id=@oper_id" + menuFilter
                    + " group by m.menu_id having max(case when g.grant0='1' then 1 else 0 end)=1 order by m.menu_id";
                ps.Add(new SqlParameter("@oper_id", operId ?? string.Empty));
            }
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.Database.SqlQuery<OperationRights>(sql, ps.ToArray()).ToList();
            }
        }

        /// <summary>最近一次取二维码文件名时的类型与文件</summary>
        private string _wxdQrType;
        private string _wxdQrFile;

        public string GetWxdShopId()
        {
            return new SysSettingService().GetSystemValByVarId("wxd_shopid", string.Empty, false);
        }

        public bool IsWxdEnabled
        {
            get { return !string.IsNullOrEmpty(GetWxdShopId()); }
        }

        public bool IsWx3()
        {
            return new SysSettingService().ShowSysVarId("is_wx3");
        }

        public bool GetWxdQrCodeName(string qrcodeType, ref string picFile, ref string msg)
        {
            string shopId = GetWxdShopId();
            if (string.IsNullOrEmpty(shopId))
            {
                msg = "未开通微小店";
                return false;
            }
            string root = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
            _wxdQrType = string.IsNullOrEmpty(qrcodeType) ? "0" : qrcodeType;
            _wxdQrFile = Path.Combine(root, "Photo", "wxdQrCode", string.Format("{0}_{1}.png", shopId, _wxdQrType));
            picFile = _wxdQrFile;
            return true;
        }

        /// <summary>
        /// 二维码内容为微小店地址：参数 wxd_qrcode_url(含 {0} 店铺号、{1} 类型)
        /// </summary>
        public bool SaveWxdQrCode(ref string msg)
        {
            if (string.IsNullOrEmpty(_wxdQrFile))
            {
                msg = "未取得二维码文件名";
                return false;
            }
            string url = new SysSettingService().GetSystemValByVarId("wxd_qrcode_url", string.Empty);
            if (string.IsNullOrEmpty(url))
            {
                msg = "未设置微小店地址(wxd_qrcode_url)";
                return false;
            }
            QrCode qrCode;
            if (!new QrEncoder(ErrorCorrectionLevel.M).TryEncode(string.Format(url, GetWxdShopId(), _wxdQrType), out qrCode))
            {
                msg = "二维码生成失败";
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_wxdQrFile));
            using (FileStream fs = new FileStream(_wxdQrFile, FileMode.Create))
            {
                new GraphicsRenderer(new FixedModuleSize(6, QuietZoneModules.Two), Brushes.Black, Brushes.White)
                    .WriteToStream(qrCode.Matrix, ImageFormat.Png, fs);
            }
            return true;
        }

        private static t_sys_operator GetOperator(string operId)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_sys_operator.AsNoTracking().FirstOrDefault(o => o.oper_id == operId);
            }
        }

        /// <summary>在加盟总部("1")登录时为该总部及其下属门店，否则只有登录门店</summary>
        private static IQueryable<t_bd_branch_info> FilterByHeader(EvmetorRepository rep, IQueryable<t_bd_branch_info> query, string loginBranchNo)
        {
            bool isHeader = rep.t_bd_branch_info.Any(e => e.branch_no == loginBranchNo && e.trade_type == PublicConst.TRADE_TYPE_MODEL);
            return isHeader
                ? query.Where(t => (t.branch_header != HeadBranchNo && t.branch_header == loginBranchNo) || t.branch_no == loginBranchNo)
                : query.Where(t => t.branch_no == loginBranchNo);
        }

        /// <summary>type "0"：总部直属的非加盟门店；"1"：去掉加盟总部下属的门店；其它不过滤</summary>
        private static IQueryable<t_bd_branch_info> FilterByType(EvmetorRepository rep, IQueryable<t_bd_branch_info> query, string type)
        {
            switch (type)
            {
                case "0":
                    return query.Where(t => t.branch_header == HeadBranchNo && t.trade_type != PublicConst.TRADE_TYPE_MODEL);
                case "1":
                    List<string> chainHeads = rep.t_bd_branch_info.Where(e => e.trade_type == PublicConst.TRADE_TYPE_MODEL).Select(e => e.branch_no).ToList();
                    return query.Where(t => !chainHeads.Contains(t.branch_header));
                default:
                    return query;
            }
        }
    }
}
