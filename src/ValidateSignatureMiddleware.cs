/*
 * Compares values written in the invoice's XAdES signature block with values recomputed from the
 * invoice or read from the certificate. The two digest checks hash text through GetHexDigest. The
 * issuer name and serial number come from the X509Certificate2 object.
 */
using System;
using System.Globalization;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace ZatcaCLR
{
    /// <summary>
    /// Each check returns true when the value in the invoice is wrong.
    /// </summary>
    public partial class ValidateSignatureMiddleware : Middleware
    {
        private static bool ValidateSignedPropertiesDigest(XmlDocument document)
        {
            XmlNode signedProperties = EInvoice.SelectNode(document, "//xades:SignedProperties");
            // A missing SignedProperties element counts as wrong rather than being skipped. The
            // digest covers OuterXml as XmlDocument serializes it, so any change to whitespace or
            // attributes inside that element changes the result.
            return signedProperties == null
                || GetHexDigest(signedProperties.OuterXml) != EInvoice.GetValue(document, "//ds:Reference[@URI='#xadesSignedProperties']/ds:DigestValue");
        }

        private static bool ValidateSignedCertificateDigest(XmlDocument document, string certificate)
        {
            // The certificate string is hashed exactly as it is passed in, so the signed digest
            // only matches the same Base64 text, character for character.
            return GetHexDigest(certificate) != EInvoice.GetValue(document, "//xades:SigningCertificate/xades:Cert/xades:CertDigest/ds:DigestValue");
        }

        private static bool ValidateIssuerName(XmlDocument document, X509Certificate2 certificate)
        {
            return certificate.Issuer != EInvoice.GetValue(document, "//xades:IssuerSerial/ds:X509IssuerName");
        }

        private static bool ValidateSerialNumber(XmlDocument document, X509Certificate2 certificate)
        {
            // The leading "0" stops a serial whose first hex digit is 8 or above from parsing as
            // negative: "8F" alone gives -113, while "08F" gives 143.
            string serialNumber = BigInteger.Parse("0" + certificate.SerialNumber, NumberStyles.HexNumber).ToString();
            return serialNumber != EInvoice.GetValue(document, "//xades:IssuerSerial/ds:X509SerialNumber");
        }

        /// <summary>
        /// Base64 of the lowercase hex SHA-256 of the text.
        /// </summary>
        private static string GetHexDigest(string text)
        {
            // SHA-256 gives 32 bytes, which become 64 hex characters; the Base64 of those 64 bytes
            // is 88 characters long.
            string hex = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(hex));
        }
    }
}
