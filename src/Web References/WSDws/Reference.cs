/*
 * SOAP client for the Document Workspace service's folder operations. Each method sends its single
 * url through the inherited Invoke and casts results[0] to a string. The outcome exists only in
 * that text, so a caller has to parse it to tell success from failure.
 */
namespace QUALEFEN.Modules.SharePointFileExplorer.WSDws {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    /// <summary>
    /// Client of the site's Document Workspace web service (_vti_bin/Dws.asmx), holding the
    /// operations that SharePointController calls. Each returns "&lt;Result/&gt;" or an Error
    /// element as text.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DwsSoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/dws/")]
    public partial class Dws : SoapHttpClientProtocol {

        /// <summary>
        /// This differs from the Copy and Lists namespace by its dws/ suffix. Both the wrapped
        /// elements and the SOAPAction are built from it.
        /// </summary>
        private const string NS = "http://schemas.microsoft.com/sharepoint/soap/dws/";

        [SoapDocumentMethod(NS + "CreateFolder", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string CreateFolder(string url) {
            object[] results = this.Invoke("CreateFolder", new object[] {
                        url});
            return ((string)(results[0]));
        }

        [SoapDocumentMethod(NS + "DeleteFolder", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string DeleteFolder(string url) {
            object[] results = this.Invoke("DeleteFolder", new object[] {
                        url});
            return ((string)(results[0]));
        }
    }
}
