/*
 * Shows that a standard invoice runs only initialization, XSD, both schematrons and the PIH check,
 * with no hash, certificate, QR or signature steps. Single edits then show that each broken rule
 * is reported in the right step, with its code, its severity and a prefixed location.
 */
using System.Linq;
using Xunit;
using static ZatcaCLR.Tests.Invoices;

namespace ZatcaCLR.Tests
{
    public class RuleSetTests
    {
        [Fact]
        public void StandardInvoiceRunsTheShortChainValid()
        {
            var result = Validate(Standard);

            Assert.Equal(new[] { "Initialization Step (Standard EInvoice)", "Validate XSD", "Validate EN Schematron", "Validate KSA Schematron", "Validate EInvoice PIH" },
                result.Steps.Select(step => step.Operation));
            Assert.All(result.Steps, step => Assert.True(step.IsValid, step.Operation));
            Assert.All(result.Steps, step => Assert.Empty(step.Warnings));
        }

        [Fact]
        public void ElementOutsideTheUblNamespacesFailsTheXsdStep()
        {
            // Dropping the cbc: prefix puts ProfileID outside the UBL namespaces, which the XSD
            // step rejects.
            var step = Step(Validate(Standard.Replace("<cbc:ProfileID>reporting:1.0</cbc:ProfileID>", "<ProfileID>reporting:1.0</ProfileID>")), "Validate XSD");

            Assert.NotEmpty(step.Errors);
            Assert.False(step.IsValid);
        }

        /// <summary>
        /// Each row makes one edit. Removing the invoice ID breaks BR-02, reported at the root.
        /// Changing the first digit of the seller's CompanyID breaks BR-KSA-40 as an error. A
        /// two-digit building number breaks BR-KSA-37 only as a warning.
        /// </summary>
        [Theory]
        [InlineData("<cbc:ID>SME00010</cbc:ID>", "", "Validate EN Schematron", "BR-02", false,
            "/Invoice[1]")]
        [InlineData("<cbc:CompanyID>399999999900003", "<cbc:CompanyID>499999999900003", "Validate KSA Schematron", "BR-KSA-40", false,
            "/Invoice[1]/cac:AccountingSupplierParty[1]/cac:Party[1]/cac:PartyTaxScheme[1]/cbc:CompanyID[1]")]
        [InlineData("<cbc:BuildingNumber>1234", "<cbc:BuildingNumber>12", "Validate KSA Schematron", "BR-KSA-37", true,
            "/Invoice[1]/cac:AccountingSupplierParty[1]/cac:Party[1]/cac:PostalAddress[1]/cbc:BuildingNumber[1]")]
        public void BrokenRuleIsReportedWithItsLocation(string text, string replacement, string operation, string code, bool warning, string location)
        {
            var step = Step(Validate(Standard.Replace(text, replacement)), operation);

            var message = Assert.Single(warning ? step.Warnings : step.Errors);
            Assert.StartsWith("CODE: " + code + ", MESSAGE: ", message);
            Assert.EndsWith("(Location: " + location + ")", message);
            // A step with only warnings stays valid, while any error makes it invalid, so IsValid
            // equals the warning flag.
            Assert.Equal(warning, step.IsValid);
        }
    }
}
