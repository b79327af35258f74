/*
 * Wraps one parsed invoice XML document together with its certificate text, private key, previous
 * invoice hash and the values that middlewares compute. Read-only views such as SellerName or Hash
 * evaluate an XPath on the document at each read. Middlewares share one instance: they read these
 * views, store computed values (GeneratedHash, ParsedCertificate, GeneratedQR) and append their
 * steps to the single Result made in the constructor.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace ZatcaCLR
{
    public class EInvoice
    {
        private Result result;
        private XmlDocument document;
        private string certificate;
        private string privateKey;
        private string pih;
        /// <summary>
        /// GeneratedHash, ParsedCertificate and GeneratedQR are empty until the matching
        /// middlewares run and set them.
        /// </summary>
        private string generatedHash;
        private X509Certificate2 parsedCertificate;
        private string generatedQR;

        public EInvoice(string xml, string crt, string key, string pih)
        {
            this.result = new Result();
            this.document = new XmlDocument();
            // LoadXml throws XmlException for malformed text, so no EInvoice exists for unparsable
            // input.
            this.document.LoadXml(xml);
            this.certificate = crt;
            this.privateKey = key;
            this.pih = pih;
        }

        public EInvoice(string xml, string crt, string key)
            : this(xml, crt, key, null)
        {
        }

        public XmlDocument Document
        {
            get
            {
                return document;
            }
            set
            {
                document = value;
            }
        }

        public string Certificate
        {
            get
            {
                return certificate;
            }
            set
            {
                certificate = value;
            }
        }

        public string PrivateKey
        {
            get
            {
                return privateKey;
            }
            set
            {
                privateKey = value;
            }
        }

        public string PIH
        {
            get
            {
                return pih;
            }
            set
            {
                pih = value;
            }
        }

        public string GeneratedHash
        {
            get
            {
                return generatedHash;
            }
            set
            {
                generatedHash = value;
            }
        }

        public X509Certificate2 ParsedCertificate
        {
            get
            {
                return parsedCertificate;
            }
            set
            {
                parsedCertificate = value;
            }
        }

        public string GeneratedQR
        {
            get
            {
                return generatedQR;
            }
            set
            {
                generatedQR = value;
            }
        }

        /// <summary>
        /// Each of these properties reads from the current Document on every get, and its empty
        /// setter discards any assigned value. A missing element reads as "".
        /// </summary>
        public string SellerName
        {
            get { return GetValue(document, "cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName"); }
            set { }
        }
        public string VatRegisteration
        {
            get { return GetValue(document, "cac:AccountingSupplierParty/cac:Party/cac:PartyTaxScheme/cbc:CompanyID"); }
            set { }
        }
        public string InvoiceTotal
        {
            get { return GetValue(document, "cac:LegalMonetaryTotal/cbc:TaxInclusiveAmount"); }
            set { }
        }
        public string PayableAmount
        {
            get { return GetValue(document, "cac:LegalMonetaryTotal/cbc:PayableAmount"); }
            set { }
        }
        public string VatTotal
        {
            get { return GetValue(document, "cac:TaxTotal/cbc:TaxAmount"); }
            set { }
        }
        public string InvoiceCertificate
        {
            set { }
        }
        public string Signature
        {
            // Paths starting with "//" search the whole document, not just the children of the
            // root element.
            get { return GetValue(document, "//ds:SignatureValue"); }
            set { }
        }
        public string QR
        {
            get { return GetValue(document, "cac:AdditionalDocumentReference[cbc:ID='QR']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject"); }
            set { }
        }
        public string Hash
        {
            // This is the digest stored in the XML, unlike GeneratedHash, which
            // GenerateHashMiddleware computes.
            get { return GetValue(document, "//ds:Reference[@Id='invoiceSignedData']/ds:DigestValue"); }
            set { }
        }
        public string Uuid
        {
            set { }
        }
        public string InvoicePIH
        {
            get { return GetValue(document, "cac:AdditionalDocumentReference[cbc:ID='PIH']/cac:Attachment/cbc:EmbeddedDocumentBinaryObject"); }
            set { }
        }
        public bool IsSimplified
        {
            // Only the first two characters of the name attribute count: "0211010" gives true,
            // "0100000" gives false. A missing attribute reads as "", which gives false.
            get { return GetValue(document, "cbc:InvoiceTypeCode/@name").StartsWith("02"); }
            set { }
        }
        /// <summary>
        /// The issue date and time as one time stamp, IssueDate "T" IssueTime.
        /// </summary>
        public string GetIssueDateTimeString()
        {
            return GetIssueDateTimeString(document);
        }

        /// <summary>
        /// A missing IssueTime still yields the date followed by a bare "T".
        /// </summary>
        internal static string GetIssueDateTimeString(XmlDocument document)
        {
            return GetValue(document, "cbc:IssueDate") + "T" + GetValue(document, "cbc:IssueTime");
        }

        /// <summary>
        /// The text of the first node the path selects from the root element, or "" when there is none.
        /// </summary>
        internal static string GetValue(XmlDocument document, string xpath)
        {
            XmlNode node = SelectNode(document, xpath);
            return node != null ? node.InnerText : "";
        }

        /// <summary>
        /// Registers the cac, cbc, ds and xades prefixes on every call, so callers can use them in
        /// any path. The path is evaluated against the root element, and only the first matching
        /// node is returned, or null when nothing matches.
        /// </summary>
        internal static XmlNode SelectNode(XmlDocument document, string xpath)
        {
            var namespaces = new XmlNamespaceManager(document.NameTable);
            namespaces.AddNamespace("cac", "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2");
            namespaces.AddNamespace("cbc", "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2");
            namespaces.AddNamespace("ds", "http://www.w3.org/2000/09/xmldsig#");
            namespaces.AddNamespace("xades", "http://uri.etsi.org/01903/v1.3.2#");
            return document.DocumentElement.SelectSingleNode(xpath, namespaces);
        }

        /// <summary>
        /// Middlewares add their steps to this object, and Validate returns it.
        /// </summary>
        public Result Result
        {
            get
            {
                return result;
            }
        }
    }
}
