using System;
using System.IO;
using ZatcaCLR;

// Arguments: the invoice file, the certificate file (Base64 of the DER certificate) and the PIH.
if (args.Length != 3)
{
    Console.Error.WriteLine("usage: Example <invoice.xml> <certificate.txt> <pih>");
    return 1;
}
var result = new EInvoiceValidator().Validate(File.ReadAllText(args[0]), File.ReadAllText(args[1]).Trim(), args[2]);
Console.WriteLine(JsonConvert.Serialize(result));
return 0;
