/*
 * Computes the invoice hash. It transforms the XML with an embedded XSL resource, canonicalizes
 * the result with C14N, takes its SHA-256 digest and stores the digest as Base64 in GeneratedHash.
 * The step is recorded in the invoice's Result before any work starts.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;

namespace ZatcaCLR
{
    public class GenerateHashMiddleware: Middleware
    {
        public override void Execute(EInvoice invoice)
        {
            var result = new Result("Generate EInvoice Hash");

            invoice.Result.Steps.Add(result);
            try
            {

                string cleanInvoice = null;
                try
                {
                    cleanInvoice = Utility.ApplyXSLT(invoice.Document.OuterXml, Utility.GetResourceString(1002, 100201));
                }
                catch (Exception ex)
                {
                    result.Errors.Add("Cannot apply XSL file." + '\n' + ex.Message + '\n' + ex.StackTrace);
                    // Returning here skips base.Execute, so no later middleware in the chain runs.
                    return;
                }

                if (string.IsNullOrEmpty(cleanInvoice))
                {
                    result.Errors.Add("Error applying XSL file.");
                    return;
                }
                var streamData = new MemoryStream(Encoding.UTF8.GetBytes(cleanInvoice));
                // Canonicalization fixes the byte form of the XML, so equal documents hash the
                // same whatever their formatting.
                var transform = new XmlDsigC14NTransform();
                transform.LoadInput(streamData);
                var hashOutput = transform.GetDigestedOutput(SHA256.Create());
                var hashString = Convert.ToBase64String(hashOutput);
                invoice.GeneratedHash = hashString;
                result.ResultedValue = invoice.GeneratedHash;
                result.IsValid = true;

            }
            catch (Exception ex)
            {
                result.Errors.Add(ex.Message);
            }

            // Later failures are caught above, so the chain still continues after them.
            base.Execute(invoice);
        }
    }
}
