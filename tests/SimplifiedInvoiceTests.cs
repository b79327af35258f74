/*
 * Runs the simplified invoice through the full ten-step chain, then edits one part at a time to
 * show which steps each change reaches. A new payable amount breaks the signature digests and the
 * QR hash. Edited signed properties fail only their own signature check. A different issue time is
 * only a QR warning. A bad PIH or empty inputs fail their own steps without stopping the chain.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static ZatcaCLR.Tests.Invoices;

namespace ZatcaCLR.Tests
{
    public class SimplifiedInvoiceTests
    {
        private static readonly string[] Chain =
        {
            "Initialization Step (Simplified EInvoice)", "Validate XSD", "Validate EN Schematron", "Validate KSA Schematron",
            "Generate EInvoice Hash", "Parse Certificate", "Generate EInvoice QR", "Validate EInvoice QR",
            "Validate EInvoice Signature", "Validate EInvoice PIH",
        };

        [Fact]
        public void ShippedInvoiceIsValidInEveryStep()
        {
            var result = Validate(Simplified);

            Assert.Equal(Chain, result.Steps.Select(step => step.Operation));
            Assert.All(result.Steps, step =>
            {
                Assert.True(step.IsValid, step.Operation);
                Assert.Empty(step.Errors);
                Assert.Empty(step.Warnings);
            });
            // The generated QR holds tags 1 to 7, the same as the start of the invoice's own QR.
            byte[] generated = Convert.FromBase64String(Step(result, "Generate EInvoice QR").ResultedValue);
            byte[] embedded = Convert.FromBase64String(new EInvoice(Simplified, null, null).QR);
            Assert.Equal(generated, embedded.Take(generated.Length));
            // The extra bytes in the embedded QR are entries after tag 7, which the generated QR
            // does not contain.
            Assert.True(embedded.Length > generated.Length);
        }

        [Fact]
        public void ChangedPayableAmountFailsHashSignatureAndQR()
        {
            var result = Validate(Simplified.Replace(">230.00</cbc:PayableAmount>", ">231.00</cbc:PayableAmount>"));

            Assert.Equal(Chain, result.Steps.Select(step => step.Operation));
            var signature = Step(result, "Validate EInvoice Signature");
            // The new amount changes the signed content, so the recorded data digest, the
            // signature over it and the QR's hashedXml all stop matching; the PIH step does not
            // depend on the amount.
            Assert.Contains(signature.Errors, error => error.Contains("invoiceSignedDataDigestValue"));
            Assert.Contains(signature.Errors, error => error.Contains("signatureValue"));
            Assert.Contains(Step(result, "Validate EInvoice QR").Errors, error => error.Contains("hashedXml"));
            Assert.True(Step(result, "Validate EInvoice PIH").IsValid);
        }

        [Theory]
        [InlineData("(<xades:SigningTime>)", "xadesSignedPropertiesDigestValue")]
        [InlineData(@"(<xades:CertDigest>\s*<ds:DigestMethod[^>]*>\s*<ds:DigestValue>)", "signingCertificateDigestValue")]
        [InlineData("(<ds:X509IssuerName>)", "X509IssuerName")]
        [InlineData("(<ds:X509SerialNumber>)", "X509SerialNumber")]
        public void ChangedSignedPropertyFailsItsSignatureCheck(string element, string code)
        {
            // "${1}1" keeps the matched opening tag and writes a 1 right after it, so a value of
            // 123 would become 1123. The CertDigest pattern skips over DigestMethod to reach its
            // DigestValue.
            var result = Validate(Regex.Replace(Simplified, element, "${1}1"));

            Assert.Contains(Step(result, "Validate EInvoice Signature").Errors, error => error.Contains("CODE: " + code + ","));
            // The QR step stays valid, which shows that none of these elements feed the QR checks.
            Assert.True(Step(result, "Validate EInvoice QR").IsValid);
        }

        [Fact]
        public void IssueTimeOtherThanQRTimeStampIsAWarning()
        {
            var result = Validate(Simplified.Replace("<cbc:IssueTime>10:30:00", "<cbc:IssueTime>11:30:00"));

            Assert.Contains(Step(result, "Validate EInvoice QR").Warnings, warning => warning.Contains("CODE: timeStamp,"));
        }

        [Fact]
        public void WrongPihFailsOnlyThePihStep()
        {
            // Any PIH other than the one the invoice carries fails only the PIH step; the message
            // text, including its spacing and casing, is matched exactly.
            var result = Validate(Simplified, pih: "d3Jvbmc=");

            Assert.Equal(new[] { "Validate EInvoice PIH" }, result.Steps.Where(step => !step.IsValid).Select(step => step.Operation));
            Assert.Contains("CODE: KSA-13, MESSAGE : PIH is inValid", Step(result, "Validate EInvoice PIH").Errors);
        }

        [Fact]
        public void EmptyCertificateAndPihAreInitializationErrorsAndTheChainRunsOn()
        {
            // An empty certificate and PIH become initialization errors, in this order, yet all
            // ten steps still run; the certificate parse and signature steps then fail.
            var result = Validate(Simplified, "", "");

            Assert.Equal(Chain, result.Steps.Select(step => step.Operation));
            Assert.Equal(new[] { "Invalid certificate content.", "Invalid PIH content" }, result.Steps[0].Errors);
            Assert.False(Step(result, "Parse Certificate").IsValid);
            Assert.False(Step(result, "Validate EInvoice Signature").IsValid);
        }
    }
}
