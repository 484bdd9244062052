using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using Xunit;

namespace EVMETOR.Tests.Admin
{
    /// <summary>
    /// The operator's data and price rights (OperGrantService) as the screens and reports take them.
    /// </summary>
    [Collection("sql")]
    public class GrantTests
    {
        private readonly SqlStandIn _sql;

        public GrantTests(SqlStandIn sql)
        {
            _sql = sql;
        }

        /// <summary>An operator holding the given data rows (data_type as stored, and the granted codes).</summary>
        private class Holding : OperGrantService
        {
            private readonly List<DataRight> _rights;

            public Holding(params DataRight[] rights)
            {
                _rights = rights.ToList();
            }

            public override List<DataRight> GetDataRights(string operId)
            {
                return _rights;
            }
        }

        /// <summary>
        /// A brand right (data_type "1") limits the items to its brands and is no price right: only a price right lifts
        /// the brand and class limits.
        /// </summary>
        [Fact]
        public void BrandRight_LimitsToItsBrands_OnlyAPriceRightLiftsIt()
        {
            DataRightType type;
            string data;
            var brand = new DataRight { dataRightType = (DataRightType)1, typeList = { "A1" } };

            Assert.True(new Holding(brand).CheckDataGrant("0002", out type, out data));
            Assert.Equal(DataRightType.Brand, type);
            Assert.NotEqual(DataRightType.price, type);
            Assert.Equal("'A1'", data);

            Assert.True(new Holding(brand, new DataRight { dataRightType = DataRightType.price }).CheckDataGrant("0002", out type, out data));
            Assert.Equal("", data);
        }

        /// <summary>
        /// An operator without any price bit sees no price column; the administrator sees them all.
        /// </summary>
        [Fact]
        public void PriceColumns_NoPriceRight_SeesNone()
        {
            var cols = new List<t_sys_grid_column_setting>();

            string log = _sql.LogOf(() => new RTGridColumnCtrl().DealColumnsWithOperRights("0002", cols));

            Assert.Empty(cols);
            Assert.Contains(log.Split('\n'), l => l.Contains("price_grant") && l.Contains("N'0002'"));
            new RTGridColumnCtrl().DealColumnsWithOperRights(OperGrantService.AdminOperId, cols);
            Assert.Equal(5, cols.Count);
        }
    }
}
