/*
 * Typed SOAP client for the Copy service. Each method hands its arguments, in order, to the
 * inherited Invoke, which sends a document/literal wrapped request whose SOAPAction is NS plus the
 * operation name. Invoke returns the reply as an object array: index 0 is the operation's uint
 * return and the later indexes are the out parameters in the order they are declared. The class
 * sets no Url of its own, so a caller sets the inherited Url before any call.
 */
namespace QUALEFEN.Modules.SharePointFileExplorer.WSCopy {
    using System.ComponentModel;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// Client of the site's Copy web service (_vti_bin/Copy.asmx), holding the operations that
    /// SharePointController calls.
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "CopySoap", Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class Copy : SoapHttpClientProtocol {

        /// <summary>
        /// The request and response elements are serialised in this namespace, so it has to match
        /// the service's namespace exactly.
        /// </summary>
        private const string NS = "http://schemas.microsoft.com/sharepoint/soap/";

        /// <summary>
        /// Only Url goes out; Fields and Stream come back as out values. The base64Binary mapping
        /// makes the serializer decode the Stream element's Base64 text into the file's bytes.
        /// </summary>
        [SoapDocumentMethod(NS + "GetItem", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetItem(string Url, out FieldInformation[] Fields, [XmlElement(DataType = "base64Binary")] out byte[] Stream) {
            object[] results = this.Invoke("GetItem", new object[] {
                        Url});
            // results[1] and results[2] follow the declared order of the out parameters, Fields
            // and then Stream.
            Fields = ((FieldInformation[])(results[1]));
            Stream = ((byte[])(results[2]));
            return ((uint)(results[0]));
        }

        /// <summary>
        /// The bytes travel Base64-encoded in the request. Results reports each destination
        /// separately through its ErrorMessage, so failures have to be read from there.
        /// </summary>
        [SoapDocumentMethod(NS + "CopyIntoItems", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, [XmlElement(DataType = "base64Binary")] byte[] Stream, out CopyResult[] Results) {
            object[] results = this.Invoke("CopyIntoItems", new object[] {
                        SourceUrl,
                        DestinationUrls,
                        Fields,
                        Stream});
            Results = ((CopyResult[])(results[1]));
            return ((uint)(results[0]));
        }

        /// <summary>
        /// Copies an item that already exists on the server, so only the source and destination
        /// URLs are sent, with no bytes or fields.
        /// </summary>
        [SoapDocumentMethod(NS + "CopyIntoItemsLocal", RequestNamespace = NS, ResponseNamespace = NS, Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint CopyIntoItemsLocal(string SourceUrl, string[] DestinationUrls, out CopyResult[] Results) {
            object[] results = this.Invoke("CopyIntoItemsLocal", new object[] {
                        SourceUrl,
                        DestinationUrls});
            Results = ((CopyResult[])(results[1]));
            return ((uint)(results[0]));
        }
    }

    /// <summary>
    /// One field of a copied item; the controller sends it empty.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class FieldInformation {
    }

    /// <summary>
    /// The outcome of copying to one destination.
    /// </summary>
    [XmlType(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    public partial class CopyResult {

        /// <summary>
        /// Both fields are read from attributes of the CopyResult element, not from child elements.
        /// Each stays null when the reply leaves its attribute out.
        /// </summary>
        [XmlAttribute]
        public string ErrorMessage;

        [XmlAttribute]
        public string DestinationUrl;
    }
}
