using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ZatcaCLR
{
    public class ParseCertificateMiddleware:Middleware
    {
        public override void Execute(EInvoice invoice)
        {
            var result = new Result("Parse Certificate");

            invoice.Result.Steps.Add(result);
            try
            {
                // The certificate text is the Base64 of the DER certificate. Text that is not Base64
                // or not a certificate leaves the failure to the catch.
                X509Certificate2 x509Certificate2 = new X509Certificate2(Convert.FromBase64String(invoice.Certificate));
                //The Variable x509Certificate2 will host the value of the decoded certificate.
                //Get the x509Certificate2 in Base64 Format to be used as the value of
                //Certificate element in EInvoice XML.
                byte[] rawCertificate = x509Certificate2.Export(X509ContentType.Cert);
                // InsertLineBreaks wraps the Base64 text every 76 characters.
                string certBase64 = Convert.ToBase64String(rawCertificate, Base64FormattingOptions.InsertLineBreaks);
                invoice.ParsedCertificate = x509Certificate2;
                result.ResultedValue = certBase64;
                result.IsValid = true;
            }
            catch (Exception)
            {
                // The exception detail is dropped and only this fixed message is kept.
                // ParsedCertificate stays null, and the chain continues.
                result.Errors.Add("Parsing EInvoice Certificate");
            }

            base.Execute(invoice);
        }
    }
}
