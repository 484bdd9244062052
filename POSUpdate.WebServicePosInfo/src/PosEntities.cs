// The data types that PosService and Reference.cs name and don't hold, in the form wsdl.exe gives them.
// Only their names are known from the client: BaseEntity is the base of the sheet lines (t_im_sheet_barcode_qty),
// the two detail types are the element types of the sheets' detailList.
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace POSUpdate.WebServicePosInfo {
    [GeneratedCode("System.Xml", "4.0.30319.18408"), Serializable, DebuggerStepThrough, DesignerCategory("code")]
    [XmlType(Namespace="http://service.retail.example/")]
    [XmlInclude(typeof(t_im_sheet_barcode_qty))]
    public partial class BaseEntity {
    }

    [GeneratedCode("System.Xml", "4.0.30319.18408"), Serializable, DebuggerStepThrough, DesignerCategory("code")]
    [XmlType(Namespace="http://service.retail.example/")]
    public partial class t_im_sheet_detail {
    }

    [GeneratedCode("System.Xml", "4.0.30319.18408"), Serializable, DebuggerStepThrough, DesignerCategory("code")]
    [XmlType(Namespace="http://service.retail.example/")]
    public partial class t_pm_sheet_detail {
    }
}
