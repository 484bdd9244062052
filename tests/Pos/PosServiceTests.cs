using System;
using System.IO;
using System.Web.Services;
using System.Xml.Linq;
using System.Xml.Serialization;
using POSUpdate.WebServicePosInfo;
using Xunit;

namespace EVMETOR.Tests.Pos
{
    public class PosServiceTests
    {
        /// <summary>A sheet, with a line typed through BaseEntity, serialises as the SOAP client sends it.</summary>
        [Fact]
        public void SheetMasterSerialisesInTheServiceNamespaces()
        {
            using (var client = new PosService { Url = Environment.GetEnvironmentVariable("POS_SERVICE_URL") ?? "http://localhost/PosService.asmx" })
            {
                var binding = (WebServiceBindingAttribute)Attribute.GetCustomAttribute(client.GetType(), typeof(WebServiceBindingAttribute));
                var sheet = new t_im_sheet_master
                {
                    sheet_no = "IM0001",
                    branch_no = "0001",
                    sheet_amt = 12.5m,
                    barcodeList = new[] { new t_im_sheet_barcode_qty { item_no = "1001", qty = 2m } },
                    detailList = new[] { new t_im_sheet_detail() }
                };
                var xml = new StringWriter();
                new XmlSerializer(typeof(t_im_sheet_master), binding.Namespace).Serialize(xml, sheet);

                var root = XDocument.Parse(xml.ToString()).Root;
                XNamespace d = "http://service.retail.example/";
                Assert.Equal(XName.Get("t_im_sheet_master", binding.Namespace), root.Name);
                Assert.Equal("IM0001", (string)root.Element(d + "sheet_no"));
                Assert.Equal(12.5m, (decimal)root.Element(d + "sheet_amt"));
                Assert.Equal("true", (string)root.Element(d + "pay_date").Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "nil"));
                var line = root.Element(d + "barcodeList").Element(d + "t_im_sheet_barcode_qty");
                Assert.Equal("1001", (string)line.Element(d + "item_no"));
                Assert.Equal(2m, (decimal)line.Element(d + "qty"));
                Assert.NotNull(root.Element(d + "detailList").Element(d + "t_im_sheet_detail"));
            }
        }
    }
}
