using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// One row per member marketing group. flow_id is the serial that filter rows point back to
    /// through group_no; vip_count is a plain int, so it reads 0 rather than null when unset.
    /// </summary>
    public class VipMarketingGroupDTO : BaseEntityDTO
    {
        /// <summary>
        /// 流水号
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 会员营销组名称
        /// </summary>
        public string group_name { get; set; }
        /// <summary>
        /// 简易描述
        /// </summary>
        public string brief_desc { get; set; }
        /// <summary>
        /// 英文名称
        /// </summary>
        public string english_name { get; set; }
        /// <summary>
        /// 营销组别
        /// </summary>
        public string group_type { get; set; }
        /// <summary>
        /// 会员数量
        /// </summary>
        public int vip_count { get; set; }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime? modify_date { get; set; }
        /// <summary>
        /// 修改人ID
        /// </summary>
        public string modify_id { get; set; }
        /// <summary>
        /// 修改人
        /// </summary>
        public string modify_name { get; set; }
    }

    /// <summary>
    /// Carries a group header and its filter rows together in one object.
    /// </summary>
    public class VipMarketingGroupDetailDTO : BaseEntityDTO
    {
        /// <summary>
        /// The group whose flow_id each entry in details is expected to match through group_no.
        /// </summary>
        public VipMarketingGroupDTO master { get; set; }

        public List<VipMarketingGroupFiltersDTO> details { get; set; }
    }

    /// <summary>
    /// One filter condition of a group, holding text, number and amount range pairs plus an
    /// enumeration list. Number and amount bounds are nullable, so an unset bound stays distinct
    /// from 0.
    /// </summary>
    public class VipMarketingGroupFiltersDTO : BaseEntityDTO
    {
        /// <summary>
        /// 统计项流水号
        /// </summary>
        public decimal flow_id { get; set; }
        /// <summary>
        /// 会员营销组流水号
        /// </summary>
        public decimal group_no { get; set; }
        /// <summary>
        /// 统计项目
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 文本从
        /// </summary>
        public string value_text_from { get; set; }
        /// <summary>
        /// 文本到
        /// </summary>
        public string value_text_to { get; set; }
        /// <summary>
        /// 数量从
        /// </summary>
        public decimal? value_num_from { get; set; }
        /// <summary>
        /// 数量到
        /// </summary>
        public decimal? value_num_to { get; set; }
        /// <summary>
        /// 金额从
        /// </summary>
        public decimal? value_amt_from { get; set; }
        /// <summary>
        /// 金额到
        /// </summary>
        public decimal? value_amt_to { get; set; }
        /// <summary>
        /// 枚举值
        /// </summary>
        public string value_list { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 枚举值名称
        /// </summary>
        public string name_value_list { get; set; }
    }

    /// <summary>
    /// A statistics item that filter rows reference by item_no; sequence orders items within the
    /// categories listed below.
    /// </summary>
    public class VipMarketingGroupItemsDTO : BaseEntityDTO
    {
        /// <summary>
        /// 统计项目
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 中文名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 英文名称
        /// </summary>
        public string english_name { get; set; }
        /// <summary>
        /// 中文描述
        /// </summary>
        public string brief_desc { get; set; }
        /// <summary>
        /// 列表中的分类号 0 基本信息 1 消费记分 2 消费笔数 3 单笔最大积分 4 单笔最大金额 5 消费金额 6 消费次数 7 连续未消费
        /// </summary>
        public int category { get; set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int sequence { get; set; }
        /// <summary>
        /// 备忘
        /// </summary>
        public string memo { get; set; }
    }

    /// <summary>
    /// Unlike the other types here, this one derives from BaseReportDTO; each instance is one
    /// member row of a group listing.
    /// </summary>
    public class VipMarketingGroupVipsDTO : BaseReportDTO
    {
        public string card_type { get; set; }

        public string card_id { get; set; }

        public string card_no { get; set; }

        public string source_card_id { get; set; }

        public string father_card { get; set; }

        public string vip_name { get; set; }

        public string vip_zjm { get; set; }

        public string vip_tel { get; set; }

        public string mobile { get; set; }

    }
}
