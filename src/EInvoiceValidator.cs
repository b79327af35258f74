/*
 * Picks a validation chain for an invoice and returns the collected Result. Invoices whose type
 * code name starts with "02" go through the longer chain, which also hashes, parses the
 * certificate, builds the QR and checks QR, signature and previous hash. Other invoices skip those
 * steps. Both chains are built once per validator and reused for every call.
 */
using System;

namespace ZatcaCLR
{
    public class EInvoiceValidator
    {
        private CoRExecutor smpExecutor;
        private CoRExecutor stdExecutor;

        public EInvoiceValidator()
        {
            this.smpExecutor = new CoRExecutor();
            this.stdExecutor = new CoRExecutor();

            //SET SMP VALIDATION ORDER
            smpExecutor.AddMiddleware<ValidateInputsMiddleware>();
            smpExecutor.AddMiddleware<ValidateXSDMiddleware>();
            smpExecutor.AddMiddleware<SchematronFirstMiddleware>();
            smpExecutor.AddMiddleware<SchematronSecondMiddleware>();
            smpExecutor.AddMiddleware<GenerateHashMiddleware>();
            smpExecutor.AddMiddleware<ParseCertificateMiddleware>();
            smpExecutor.AddMiddleware<GenerateQRMiddleware>();
            smpExecutor.AddMiddleware<ValidateQRCodeMiddleware>();
            smpExecutor.AddMiddleware<ValidateSignatureMiddleware>();
            smpExecutor.AddMiddleware<ValidatePIHMiddleware>();

            //SET STD VALIDATION ORDER
            stdExecutor.AddMiddleware<ValidateInputsMiddleware>();
            stdExecutor.AddMiddleware<ValidateXSDMiddleware>();
            stdExecutor.AddMiddleware<SchematronFirstMiddleware>();
            stdExecutor.AddMiddleware<SchematronSecondMiddleware>();
            stdExecutor.AddMiddleware<ValidatePIHMiddleware>();
        }

        public Result Validate(string content, string certificate, string pih)
        {
            // No private key is passed, so the chains get a null PrivateKey.
            var invoice = new EInvoice(content, certificate, null, pih);
            try
            {
                if (invoice.IsSimplified)
                {
                    smpExecutor.Execute(invoice);
                }
                else
                {
                    stdExecutor.Execute(invoice);
                }
            }
            catch (Exception)
            {
                // On an exception the standard chain runs on the same invoice, so steps the failed
                // run already added stay in its Result.
                stdExecutor.Execute(invoice);
            }
            return invoice.Result;
        }
    }
}
