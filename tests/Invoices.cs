/*
 * Shared test fixtures. The invoice and certificate are read once from the Data folder beside the
 * test assembly, and the validator is wrapped so that each test passes only what it changes.
 */
using System;
using System.IO;
using System.Linq;
using ZatcaCLR;

namespace ZatcaCLR.Tests
{
    /// <summary>
    /// The shipped invoice, signed with the shipped certificate, and the PIH it carries.
    /// </summary>
    internal static class Invoices
    {
        public const string Pih = "NWZlY2ViNjZmZmM4NmYzOGQ5NTI3ODZjNmQ2OTZjNzljMmRiYzIzOWRkNGU5MWI0NjcyOWQ3M2EyN2ZiNTdlOQ==";

        public static readonly string Simplified = Read("invoice.xml");

        /// <summary>
        /// Replace changes every occurrence of name="0200000"; the tests show that this edit alone
        /// routes the invoice to the standard chain.
        /// </summary>
        public static readonly string Standard = Simplified.Replace("name=\"0200000\"", "name=\"0100000\"");

        public static readonly string Certificate = Read("certificate.txt").Trim();

        public static Result Validate(string invoice, string certificate = null, string pih = Pih)
        {
            return new EInvoiceValidator().Validate(invoice, certificate ?? Certificate, pih);
        }

        public static Result Step(Result result, string operation)
        {
            // Single throws when the step is missing or repeated, so a test fails here instead of
            // on a later assertion.
            return result.Steps.Single(step => step.Operation == operation);
        }

        private static string Read(string name)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name));
        }
    }
}
