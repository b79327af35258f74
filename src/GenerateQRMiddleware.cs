using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ZatcaCLR
{
    /// <summary>
    /// Builds a TLV payload for the QR code from tags 1 to 7 of the invoice, stores it in
    /// EInvoice.GeneratedQR and passes the invoice on.
    /// </summary>
    public class GenerateQRMiddleware: Middleware
    {
        public override void Execute(EInvoice invoice)
        {
            var result = new Result("Generate EInvoice QR");

            invoice.Result.Steps.Add(result);
            try
            {
                invoice.GeneratedQR = GenerateQrCodeFromValues(GetInvoiceDetails(invoice));
                result.ResultedValue = invoice.GeneratedQR;
                result.IsValid = true;
            }
            catch (Exception ex)
            {
                result.Errors.Add(ex.Message);
            }

            base.Execute(invoice);
        }

        /// <summary>
        /// SortedDictionary keeps the tags in ascending order, so the TLV output follows tag order.
        /// Add throws on a duplicate tag.
        /// </summary>
        private static SortedDictionary<int, byte[]> GetInvoiceDetails(EInvoice invoice)
        {
            var tags = new SortedDictionary<int, byte[]>();

            //[1]	Seller’s Name
            //SE Invoice.SellerTradeParty.Name
            tags.Add(1, Encoding.UTF8.GetBytes(invoice.SellerName));
            //[2]	VAT Registration Number of the Seller
            //BT-31 / BT-32
            tags.Add(2, Encoding.UTF8.GetBytes(invoice.VatRegisteration));
            //[3]	Time Stamp of the Invoice (date and time)
            //Combination of BT-2 and BT-3 
            tags.Add(3, Encoding.UTF8.GetBytes(invoice.GetIssueDateTimeString()));
            //[4]	Invoice Total (with VAT)
            tags.Add(4, Encoding.UTF8.GetBytes(invoice.InvoiceTotal));
            //[5]	VAT Total
            tags.Add(5, Encoding.UTF8.GetBytes(invoice.VatTotal));
            //[6]	Hash of the XML invoice
            tags.Add(6, Encoding.UTF8.GetBytes(invoice.Hash));
            //[7]	ECDSA signature value
            tags.Add(7, Encoding.UTF8.GetBytes(invoice.Signature));

            return tags;
        }

        /// <summary>
        /// Writes each entry with Utility.WriteTLV and joins the bytes before Base64 encoding. For
        /// example, 3 bytes become 4 characters.
        /// </summary>
        private static string GenerateQrCodeFromValues(SortedDictionary<int, byte[]> details)
        {
            var tlvList = new List<byte>();
            foreach (int key in details.Keys)
            {
                tlvList.AddRange(Utility.WriteTLV((uint)key, details[key]));
            }
            return Convert.ToBase64String(tlvList.ToArray());
        }
    }
}
