/*
 * Decodes the invoice's Base64 QR as a run of tag-length-value entries. It then uses BouncyCastle
 * to take the public key and signature from the parsed certificate, and passes them with the
 * entries to the consistency check. The step's Result is added to the invoice before any parsing,
 * so a failing QR still leaves its step in the chain. The catch turns every failure into an error,
 * so base.Execute is reached afterwards and the next middleware still runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Security;

namespace ZatcaCLR
{
    public partial class ValidateQRCodeMiddleware : Middleware
    {
        /// <summary>
        /// Splits the invoice's QR into its TLV entries (tags 1 to 7 as UTF-8 text, 8 and 9 as Base64)
        /// and checks them against the invoice and the parsed certificate.
        /// </summary>
        public override void Execute(EInvoice invoice)
        {
            Result result = new Result("Validate EInvoice QR");
            invoice.Result.Steps.Add(result);
            try
            {
                byte[] data = Convert.FromBase64String(invoice.QR);
                SortedDictionary<int, string> values = new SortedDictionary<int, string>();
                int pos = 0;
                while (pos < data.Length)
                {
                    int tag = (int)ReadTag(data, ref pos);
                    int length = ReadLength(data, ref pos);
                    // A repeated tag overwrites the earlier value, and the SortedDictionary keeps
                    // entries in tag order whatever order the QR uses. Tags from 8 up are kept as
                    // Base64, so their binary key and signature bytes can be compared as text.
                    values[tag] = tag < 8 ? Encoding.UTF8.GetString(data, pos, length) : Convert.ToBase64String(data, pos, length);
                    // A length that reaches past the end of the data makes GetString or
                    // ToBase64String throw, and the catch records that as a QR-Code error.
                    pos += length;
                }
                var certificate = DotNetUtilities.FromX509Certificate(invoice.ParsedCertificate);
                // The key is compared as Base64 of the whole DER SubjectPublicKeyInfo, including
                // the algorithm identifier, not just the raw key bits.
                string publicKey = Convert.ToBase64String(certificate.CertificateStructure.SubjectPublicKeyInfo.GetEncoded());
                ValidateQRCodeAndInvoiceTagsConsistency(result, values, invoice, publicKey, Convert.ToBase64String(certificate.GetSignature()));
            }
            catch (Exception ex)
            {
                result.Errors.Add("CODE: QR-Code, MESSAGE: " + ex.Message);
            }
            result.IsValid = result.Errors.Count == 0;
            base.Execute(invoice);
        }

        private static bool AreEinvoiceAndQrTimestampsEqual(XmlDocument document, string qrTimestamp)
        {
            // Both sides are parsed with the invariant culture, so timestamps that are written
            // differently but equal in value still match; in the tests, moving the issue time from
            // 10:30:00 to 11:30:00 makes them differ.
            return DateTime.Parse(EInvoice.GetIssueDateTimeString(document), CultureInfo.InvariantCulture)
                == DateTime.Parse(qrTimestamp, CultureInfo.InvariantCulture);
        }
    }
}
