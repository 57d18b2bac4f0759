/*
 * SOAP client for the Lists service. Each method passes its arguments by position to Invoke, and
 * the returned XmlNode sits at index 0 of the reply array. Queries, view fields and options are
 * XmlNode values, so callers build that XML themselves and read each reply by walking its nodes,
 * not typed objects. The class sets no Url of its own.
 */
namespace QUALEFEN.Modules.SharePointFileExplorer.WSLists {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml;

    /// <summary>
    /// Client of the site's Lists web service (_vti_bin/Lists.asmx), holding the operations that
    /// SharePointController calls. Each XmlNode result is the element inside the operation's
    /// *Result element.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ListsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Lists : SoapHttpClientProtocol {

        private const string NS = "http://schemas.microsoft.com/sharepoint/soap/";

        /// <summary>
        /// The operation takes no parameters, which is why an empty argument array is sent.
        /// </summary>
        [SoapDocumentMethod(NS + "GetListCollection", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListCollection() {
            object[] results = this.Invoke("GetListCollection", new object[0]);
            return ((XmlNode)(results[0]));
        }

        /// <summary>
        /// The arguments are sent in this order, which matches the operation's parameters. rowLimit
        /// is a string on the wire, so a count goes as its decimal text, such as "100".
        /// </summary>
        [SoapDocumentMethod(NS + "GetListItems", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListItems(string listName, string viewName, XmlNode query, XmlNode viewFields, string rowLimit, XmlNode queryOptions, string webID) {
            object[] results = this.Invoke("GetListItems", new object[] {
                        listName,
                        viewName,
                        query,
                        viewFields,
                        rowLimit,
                        queryOptions,
                        webID});
            return ((XmlNode)(results[0]));
        }

        [SoapDocumentMethod(NS + "GetListAndView", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode GetListAndView(string listName, string viewName) {
            object[] results = this.Invoke("GetListAndView", new object[] {
                        listName,
                        viewName});
            return ((XmlNode)(results[0]));
        }

        /// <summary>
        /// updates is the Batch element holding the Method entries to apply. The reply holds one
        /// result per Method, and an error for a single Method shows only in that result.
        /// </summary>
        [SoapDocumentMethod(NS + "UpdateListItems", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode UpdateListItems(string listName, XmlNode updates) {
            object[] results = this.Invoke("UpdateListItems", new object[] {
                        listName,
                        updates});
            return ((XmlNode)(results[0]));
        }
    }
}
