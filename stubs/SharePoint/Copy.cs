// Stand-in for a SharePoint site's Copy web service (_vti_bin/Copy.asmx), holding the
// operations that the module calls.
namespace SharePointStandIn
{
    using System;
    using System.IO;
    using System.Web.Services;
    using System.Xml.Serialization;

    [WebService(Namespace = Web.NS)]
    public class Copy : WebService
    {
        [WebMethod]
        public uint GetItem(string Url, out FieldInformation[] Fields, [XmlElement(DataType = "base64Binary")] out byte[] Stream)
        {
            Fields = new FieldInformation[0];
            Stream = File.ReadAllBytes(Web.Map(Url));
            return 0;
        }

        /// <summary>
        /// Writes the bytes to each destination; a failed one has its ErrorMessage set and no
        /// DestinationUrl.
        /// </summary>
        [WebMethod]
        public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, [XmlElement(DataType = "base64Binary")] byte[] Stream, out CopyResult[] Results)
        {
            Results = Array.ConvertAll(DestinationUrls, destination => Run(destination, () => File.WriteAllBytes(Web.Map(destination), Stream)));
            return 0;
        }

        /// <summary>
        /// Copies on the server; as with CopyIntoItems, a failed destination shows only in its
        /// result.
        /// </summary>
        [WebMethod]
        public uint CopyIntoItemsLocal(string SourceUrl, string[] DestinationUrls, out CopyResult[] Results)
        {
            Results = Array.ConvertAll(DestinationUrls, destination => Run(destination, () => File.Copy(Web.Map(SourceUrl), Web.Map(destination), true)));
            return 0;
        }

        private static CopyResult Run(string destination, Action copy)
        {
            try
            {
                copy();
                return new CopyResult { DestinationUrl = destination };
            }
            catch (Exception ex)
            {
                return new CopyResult { ErrorMessage = ex.Message };
            }
        }
    }

    public class FieldInformation
    {
    }

    public class CopyResult
    {
        [XmlAttribute]
        public string ErrorMessage;

        [XmlAttribute]
        public string DestinationUrl;
    }
}
