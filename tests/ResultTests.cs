/*
 * Checks Result's step lookup by operation, and checks that a JSON round trip keeps every step's
 * operation, validity, errors, warnings and value.
 */
using System.Linq;
using Xunit;
using static ZatcaCLR.Tests.Invoices;

namespace ZatcaCLR.Tests
{
    public class ResultTests
    {
        [Fact]
        public void GetStepValueFindsAStepByItsOperation()
        {
            var result = Validate(Simplified);

            // The hash step's value equals the hash of an EInvoice built with no certificate or
            // PIH, so the hash does not depend on either. An unknown operation gives an empty
            // string, not null.
            Assert.Equal(new EInvoice(Simplified, null, null).Hash, result.GetStepValue("Generate EInvoice Hash"));
            Assert.Equal("", result.GetStepValue("No Such Step"));
        }

        [Fact]
        public void JsonKeepsStepsErrorsWarningsAndValues()
        {
            // Moving the issue time gives the QR step a warning, as the last assertion checks, so
            // the round trip is tested on non-empty warnings and not only on empty lists.
            var result = Validate(Simplified.Replace("<cbc:IssueTime>10:30:00", "<cbc:IssueTime>11:30:00"));

            var copy = JsonConvert.Deserialize<Result>(JsonConvert.Serialize(result));

            Assert.Equal(result.Steps.Select(step => step.Operation), copy.Steps.Select(step => step.Operation));
            Assert.Equal(result.Steps.Select(step => step.IsValid), copy.Steps.Select(step => step.IsValid));
            Assert.Equal(result.Steps.SelectMany(step => step.Errors), copy.Steps.SelectMany(step => step.Errors));
            Assert.Equal(result.Steps.SelectMany(step => step.Warnings), copy.Steps.SelectMany(step => step.Warnings));
            Assert.Equal(result.Steps.Select(step => step.ResultedValue), copy.Steps.Select(step => step.ResultedValue));
            Assert.NotEmpty(copy.Steps.SelectMany(step => step.Warnings));
        }
    }
}
