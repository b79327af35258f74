using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace ZatcaCLR
{
    /// <summary>
    /// Carries the invoice inputs and the values the steps produce. Each step reads and writes
    /// these fields as the chain runs.
    /// </summary>
    public class EInvoice
    {
        private Result result;
        private XmlDocument document;
        private string certificate;
        private string privateKey;
        private string pih;
        private string generatedHash;
        private X509Certificate2 parsedCertificate;
        private string generatedQR;

        /// <summary>
        /// LoadXml throws on malformed XML, so a bad document fails here before any step runs. The
        /// certificate, key and pih are stored exactly as given.
        /// </summary>
        public EInvoice(string xml, string crt, string key, string pih)
        {
            this.result = new Result();
            XmlDocument xmlDocument = new XmlDocument();
            this.document = xmlDocument;
            xmlDocument.LoadXml(xml);
            this.certificate = crt;
            this.privateKey = key;
            this.pih = pih;
        }

        /// <summary>
        /// Leaves PIH null.
        /// </summary>
        public EInvoice(string xml, string crt, string key)
            : this(xml, crt, key, (string)null)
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

        /// <summary>
        /// Set by the hash step as the Base64 of a SHA-256 digest. It stays null if that step
        /// fails.
        /// </summary>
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

        /// <summary>
        /// Set only when certificate parsing succeeds. Otherwise it stays null, and later steps
        /// still run.
        /// </summary>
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

        public string SellerName
        {
            set { }
        }
        public string VatRegisteration
        {
            set { }
        }
        public string InvoiceTotal
        {
            set { }
        }
        public string PayableAmount
        {
            set { }
        }
        public string VatTotal
        {
            set { }
        }
        public string InvoiceCertificate
        {
            set { }
        }
        public string Signature
        {
            set { }
        }
        public string QR
        {
            set { }
        }
        public string Hash
        {
            set { }
        }
        public string Uuid
        {
            set { }
        }
        public string InvoicePIH
        {
            set { }
        }
        public bool IsSimplified
        {
            set { }
        }
        /// <summary>
        /// Each step appends its own Result to Steps in the order the steps run.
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
