/*
 * Runs an e-invoice through a series of validation steps, each a Middleware subclass. Each Execute
 * shown adds its own Result to invoice.Result.Steps, fills that Result's Errors and Warnings, and
 * on its normal path sets IsValid from whether any error was recorded. It then calls base.Execute
 * with the same invoice, so every step shares one EInvoice and one step list. The checks cover
 * basic inputs, XSD conformance against schemas read from resources, QR tag values against invoice
 * fields, the ECDSA signature and certificate data, the PIH value, and two Schematron stylesheets
 * run through Saxon. Failures become message text rather than propagated exceptions in most steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Xsl;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace ZatcaCLR
{
	/// <summary>
	/// Records problems but never stops the chain: base.Execute runs even when all three checks
	/// fail.
	/// </summary>
	public class ValidateInputsMiddleware : Middleware
	{
		public override void Execute(EInvoice invoice)
		{
			Result result = new Result("Initialization Step");
			invoice.Result.Steps.Add(result);
			if (string.IsNullOrWhiteSpace(invoice.Certificate))
			{
				result.Errors.Add("Invalid certificate content.");
			}
			if (string.IsNullOrWhiteSpace(invoice.PIH))
			{
				result.Errors.Add("Invalid PIH content");
			}
			// Unlike the two checks above, this uses IsNullOrEmpty, so XML whose OuterXml is only
			// whitespace passes.
			if (string.IsNullOrEmpty(invoice.Document.OuterXml))
			{
				result.Errors.Add("Invalid invoice XML content");
			}
			string operation = invoice.IsSimplified ? "Simplified" : "Standard";
			// The label is extended in place, e.g. "Initialization Step" becomes "Initialization
			// Step (Simplified EInvoice)".
			result.Operation += " (" + operation + " EInvoice)";
			result.IsValid = result.Errors.Count == 0;
			base.Execute(invoice);
		}
	}
}

namespace ZatcaCLR
{
	public class ValidateXSDMiddleware : Middleware
	{
		/// <summary>
		/// Holds the Result of the current Execute call so EventHandler, which receives only sender
		/// and event args, can add to it; each Execute replaces it with a fresh Result.
		/// </summary>
		private Result result;

		private void EventHandler(object sender, ValidationEventArgs e)
		{
			// Only Error severity is recorded; schema warnings are dropped. Every error adds the
			// same fixed text, so the list gives one entry per reported violation but no detail
			// about where it occurred.
			if (e.Severity == XmlSeverityType.Error)
			{
				result.Errors.Add("CODE: SAXParseException, MESSAGE: Schema validation failed; XML does not comply with UBL 2.1 standards in line with ZATCA specifications");
			}
		}

		public override void Execute(EInvoice invoice)
		{
			result = new Result("Validate XSD");
			invoice.Result.Steps.Add(result);
			try
			{
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				xmlReaderSettings.DtdProcessing = DtdProcessing.Parse;
				// With no resolver, nothing external is fetched while parsing or compiling
				// schemas, so every namespace the schemas import has to be present in the set
				// built below.
				xmlReaderSettings.XmlResolver = null;
				xmlReaderSettings.ValidationType = ValidationType.Schema;
				xmlReaderSettings.ValidationEventHandler += EventHandler;
				// Each schema is read from an embedded resource addressed by the two ids and
				// registered under its target namespace.
				XmlReader xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100001));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:Invoice-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100002));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100003));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100004));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100005));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:CommonSignatureComponents-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100006));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:SignatureAggregateComponents-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100007));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:SignatureBasicComponents-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100008));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:UnqualifiedDataTypes-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100009));
				xmlReaderSettings.Schemas.Add("urn:un:unece:uncefact:documentation:2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100010));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100011));
				xmlReaderSettings.Schemas.Add("urn:oasis:names:specification:ubl:schema:xsd:QualifiedDataTypes-2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100012));
				xmlReaderSettings.Schemas.Add("urn:un:unece:uncefact:data:specification:CoreComponentTypeSchemaModule:2", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100013));
				xmlReaderSettings.Schemas.Add("http://uri.etsi.org/01903/v1.4.1#", xmlReaderFromStream);
				xmlReaderFromStream = XmlReader.Create(Utility.GetResourceStream(1000, 100014));
				xmlReaderSettings.Schemas.Add("http://www.w3.org/2000/09/xmldsig#", xmlReaderFromStream);
				// Validation runs over the serialized OuterXml text, not over the in-memory DOM.
				XmlReader xmlReader = XmlReader.Create(new StringReader(invoice.Document.OuterXml), xmlReaderSettings);
				// Reading to the end is what drives validation; with a handler attached, schema
				// violations go to EventHandler instead of throwing, while malformed XML still
				// throws and lands in the catch.
				while (xmlReader.Read())
				{
				}
				result.IsValid = result.Errors.Count == 0;
			}
			catch (Exception)
			{
				// A parse failure gets the same text as a schema violation, and IsValid is not
				// assigned on this path.
				result.Errors.Add("CODE: SAXParseException, MESSAGE: Schema validation failed; XML does not comply with UBL 2.1 standards in line with ZATCA specifications");
			}
			base.Execute(invoice);
		}
	}
}

namespace ZatcaCLR
{
	public partial class ValidateQRCodeMiddleware : Middleware
	{
		/// <summary>
		/// Values maps QR TLV tag numbers to their decoded text. A null map is replaced by an empty
		/// one, so the ContainsKey checks report tags as missing. Mismatches of tags 1, 2 and 4 to
		/// 9 add errors; tag 3 only ever adds warnings.
		/// </summary>
		private static void ValidateQRCodeAndInvoiceTagsConsistency(Result result, SortedDictionary<int, string> values, EInvoice invoice, string publicKey, string certificateSignature)
		{
			if (values == null)
			{
				values = new SortedDictionary<int, string>();
			}
			if (!values.ContainsKey(1) || !invoice.SellerName.Equals(values[1]))
			{
				result.Errors.Add("CODE: sellerName, MESSAGE: seller name does not match with qr code seller name or seller name missing in invoice");
			}
			if (!values.ContainsKey(2) || !invoice.VatRegisteration.Equals(values[2]))
			{
				result.Errors.Add("CODE: vatRegistrationNumber, MESSAGE: vat Registration Number does not match with qr code vat Registration Number or seller name missing in invoice or vatRegistrationNumber missing in invoice");
			}
			try
			{
				// Values[3] is read before any ContainsKey check, so a missing tag throws
				// KeyNotFoundException. The catch turns that, or a trailing "Z", into the same
				// timestamp warning as a mismatch.
				EnsureQRDoesntEndWithZ(values[3]);
				bool flag = AreEinvoiceAndQrTimestampsEqual(invoice.Document, values[3]);
				if (!values.ContainsKey(3) || !flag)
				{
					result.Warnings.Add("CODE: timeStamp, MESSAGE: timeStamp does not match with qr code timeStamp or timeStamp missing in invoice");
				}
			}
			catch (Exception)
			{
				result.Warnings.Add("CODE: timeStamp, MESSAGE: timeStamp does not match with qr code timeStamp or timeStamp missing in invoice");
			}
			// Tag 4 passes if it equals either PayableAmount or InvoiceTotal. The comparison is on
			// text, so "100.00" against "100" counts as a mismatch.
			if (!values.ContainsKey(4) || (!invoice.PayableAmount.Equals(values[4]) && !invoice.InvoiceTotal.Equals(values[4])))
			{
				result.Errors.Add("CODE: invoice Total , MESSAGE: Amount due for payment (BT-115) in the Invoice does not match with QR code invoice total or Amount due for payment (BT-115) missing in the Invoice.");
			}
			// Only the presence of tag 5 is checked; its value is never compared.
			if (!values.ContainsKey(5))
			{
				result.Errors.Add("CODE: QR-Code, MESSAGE: The QR code format is invalid. The required 'Tag-5 VatTotal' is missing. Please ensure adherence to the ZATCA QR code specifications.");
			}
			if (!values.ContainsKey(6) || !invoice.GeneratedHash.Equals(values[6]))
			{
				result.Errors.Add("CODE: hashedXml, MESSAGE: hashedXml does not match with qr code hashedXml or the hashedXml is missing");
			}
			if (!values.ContainsKey(7) || !invoice.Signature.Equals(values[7]))
			{
				result.Errors.Add("CODE: digital signature, MESSAGE: invoice signature value in the invoice doesn't match the invoice signature value in tag 7 of the QR code or invoice signature value missing in invoice");
			}
			if (!values.ContainsKey(8) || !publicKey.Equals(values[8]))
			{
				result.Errors.Add("CODE: publicKey, MESSAGE: public key of the certificate does not match with qr code certificate or the public key is missing");
			}
			if ((invoice.IsSimplified && !values.ContainsKey(9)) || !certificateSignature.Equals(values[9]))
			{
				result.Errors.Add("CODE: certificate signature, MESSAGE: certificate signature value in tag 9 of the QR code undefined or the certificate signature value is missing");
			}
		}

		/// <summary>
		/// Signals through an exception rather than a return value: a value that ends in "Z" after
		/// trimming throws, and the caller's catch turns that into the timestamp warning.
		/// </summary>
		private static void EnsureQRDoesntEndWithZ(string value)
		{
			value = value.Trim();
			if (value.EndsWith("Z"))
			{
				throw new Exception();
			}
		}

		/// <summary>
		/// Reads a tag in base-128 form: each byte gives 7 bits, and a set high bit means another
		/// byte follows. Pos is passed by ref and ends just past the consumed bytes.
		/// </summary>
		private uint ReadTag(byte[] data, ref int pos)
		{
			uint tag = 0u;
			int byteCount = 0;
			while (true)
			{
				if (pos >= data.Length)
				{
					throw new Exception("Premature end of data while reading TLV tag.");
				}
				byte current = data[pos];
				pos++;
				// Example: bytes 0x81 0x05 give tag 1 after the first byte, which continues
				// because 0x80 is set. The second byte makes it 5 | (1 << 7) = 133 and stops.
				tag = (current & 0x7Fu) | (tag << 7);
				byteCount++;
				if ((current & 0x80) == 0)
				{
					break;
				}
			}
			// The limit is checked only after the loop, so the bytes are already consumed when it
			// throws; four bytes hold at most 28 bits.
			if (byteCount > 4)
			{
				throw new Exception("INvalid TLV tag.");
			}
			return tag;
		}

		/// <summary>
		/// Below 0x80 the first byte is the length itself. Otherwise its low 7 bits count the
		/// big-endian bytes that follow.
		/// </summary>
		private int ReadLength(byte[] data, ref int pos)
		{
			int index = pos;
			if (index >= data.Length)
			{
				throw new Exception("Premature end of data while reading TLV length.");
			}
			int length = data[index];
			index++;
			pos = index;
			// Example: 0x05 gives length 5. The bytes 0x82 0x01 0x2C give lengthBytes 2 and length
			// 0x012C = 300, leaving pos three bytes further on.
			if ((length & 0x80) != 0)
			{
				int lengthBytes = length & 0x7F;
				// A lone 0x80 is the indefinite-length form, which is rejected.
				if (lengthBytes == 0)
				{
					throw new Exception("Indefinite length not supported.");
				}
				// The bounds check comes before the loop, so the loop cannot index past the array.
				if (index + lengthBytes > data.Length)
				{
					throw new Exception("Premature end of data while reading TLV length.");
				}
				length = 0;
				for (int j = 0; j < lengthBytes; j++)
				{
					length = data[index] | (length << 8);
					index++;
					pos = index;
				}
			}
			return length;
		}
	}
}

namespace ZatcaCLR
{
	public partial class ValidateSignatureMiddleware : Middleware
	{
		/// <summary>
		/// The certificate is decoded and its public key extracted first; the checks after that
		/// each add their own error independently. The outer catch reports any other exception,
		/// such as bad base64, as a certificate error.
		/// </summary>
		public override void Execute(EInvoice invoice)
		{
			Result result = new Result("Validate EInvoice Signature");
			invoice.Result.Steps.Add(result);
			try
			{
				byte[] certificateBuffer = Convert.FromBase64String(invoice.Certificate);
				if (certificateBuffer.Length == 0)
				{
					result.Errors.Add("CODE: certificate, MESSAGE: wrong invoiceCertificate.");
				}
				byte[] publicKeyBuffer = null;
				// A certificate that cannot be parsed is recorded here and the remaining checks
				// still run, with publicKeyBuffer left null.
				try
				{
					publicKeyBuffer = ValidateCertficiate(certificateBuffer);
				}
				catch (Exception)
				{
					result.Errors.Add("CODE: certificate, MESSAGE: wrong invoiceCertificate.");
				}
				if (!invoice.GeneratedHash.Equals(invoice.Hash))
				{
					result.Errors.Add("[Error] CODE: invoiceSignedDataDigestValue, MESSAGE: wrong invoice hashing.");
				}
				// The signature is checked over GeneratedHash, not Hash, so it is tested against
				// the computed value even when the stored one differs.
				if (!ValidateSignature(invoice.Signature, invoice.GeneratedHash, publicKeyBuffer))
				{
					result.Errors.Add("[Error] CODE: signatureValue, MESSAGE: Wrong signature value.");
				}
				if (ValidateSignedPropertiesDigest(invoice.Document))
				{
					result.Errors.Add("[Error] CODE: xadesSignedPropertiesDigestValue, MESSAGE: wrong xadesSignedPropertiesDigestValue");
				}
				if (ValidateSignedCertificateDigest(invoice.Document, invoice.Certificate))
				{
					result.Errors.Add("[Error] CODE: signingCertificateDigestValue, MESSAGE: wrong signingCertificateDigestValue");
				}
				if (ValidateIssuerName(invoice.Document, invoice.ParsedCertificate))
				{
					result.Errors.Add("[Error] CODE: X509IssuerName, MESSAGE: wrong X509IssuerName");
				}
				if (ValidateSerialNumber(invoice.Document, invoice.ParsedCertificate))
				{
					result.Errors.Add("[Error] CODE: X509SerialNumber, MESSAGE: wrong X509SerialNumber");
				}
			}
			catch (Exception)
			{
				result.Errors.Add("CODE: certificate, MESSAGE: wrong invoiceCertificate.");
			}
			result.IsValid = result.Errors.Count == 0;
			base.Execute(invoice);
		}

		/// <summary>
		/// Converts the certificate to its BouncyCastle form and returns the public key DER-encoded
		/// as SubjectPublicKeyInfo, the form PublicKeyFactory.CreateKey reads in ValidateSignature.
		/// An unreadable certificate throws to the caller.
		/// </summary>
		private static byte[] ValidateCertficiate(byte[] buffer)
		{
			X509Certificate2 certificate = new X509Certificate2(buffer);
			return SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(DotNetUtilities.FromX509Certificate(certificate).GetPublicKey()).GetEncoded();
		}

		/// <summary>
		/// The base64-decoded hash bytes are the signed message. SHA-256withECDSA hashes them again
		/// before the ECDSA check, so the signature must have been made over those bytes the same
		/// way, as a DER-encoded value in base64.
		/// </summary>
		private static bool ValidateSignature(string signature, string xmlHashing, byte[] publicKeyBuffer)
		{
			byte[] data = Convert.FromBase64String(xmlHashing);
			Org.BouncyCastle.Crypto.AsymmetricKeyParameter key = PublicKeyFactory.CreateKey(publicKeyBuffer);
			ISigner signer = SignerUtilities.GetSigner("SHA-256withECDSA");
			signer.Init(forSigning: false, key);
			signer.BlockUpdate(data, 0, data.Length);
			return signer.VerifySignature(Convert.FromBase64String(signature));
		}
	}
}

namespace ZatcaCLR
{
	public class ValidatePIHMiddleware : Middleware
	{
		public override void Execute(EInvoice invoice)
		{
			Result result = new Result("Validate EInvoice PIH");
			invoice.Result.Steps.Add(result);
			try
			{
				// Compares the document's InvoicePIH with the PIH supplied on the invoice, which
				// the initialization step already checked for blank text.
				if (invoice.InvoicePIH != invoice.PIH)
				{
					result.Errors.Add("CODE: KSA-13, MESSAGE : PIH is inValid");
				}
			}
			catch (Exception)
			{
				result.Errors.Add("CODE: KSA-13, MESSAGE : PIH is inValid");
			}
			result.IsValid = result.Errors.Count == 0;
			base.Execute(invoice);
		}
	}
}

namespace ZatcaCLR
{
	public class SchematronFirstMiddleware : Middleware
	{
		public override void Execute(EInvoice invoice)
		{
			Result result = new Result("Validate EN Schematron");
			invoice.Result.Steps.Add(result);
			// The stylesheet text comes from a resource; SchematronSecondMiddleware repeats this
			// logic with another resource, so changes to one usually belong in both.
			ValidateSchematrons(result, invoice, Utility.GetResourceString(1001, 100101));
			base.Execute(invoice);
		}

		private void ValidateSchematrons(Result result, EInvoice invoice, string xsl)
		{
			try
			{
				MemoryStream memoryStream = new MemoryStream();
				// Saving and then rewinding to position 0 is required; without the rewind, Saxon
				// would start reading at the end of the stream and find no document.
				invoice.Document.Save(memoryStream);
				memoryStream.Flush();
				memoryStream.Position = 0L;
				Saxon.Api.Processor processor = new Saxon.Api.Processor();
				Saxon.Api.XsltCompiler xsltCompiler = processor.NewXsltCompiler();
				StringReader input = new StringReader(xsl);
				// The stylesheet is compiled on every call, with no caching between invoices.
				Saxon.Api.XsltTransformer xsltTransformer = xsltCompiler.Compile(input).Load();
				Saxon.Api.XdmDestination destination = new Saxon.Api.XdmDestination();
				// The temp directory serves as the input's base URI, against which relative
				// references in the document resolve.
				xsltTransformer.SetInputStream(memoryStream, new Uri(Path.GetTempPath()));
				xsltTransformer.Run(destination);
				// Failed-assert elements are looked for exactly two levels down: among the
				// children of each top-level node of the report.
				foreach (Saxon.Api.XdmNode item in destination.XdmNode.Children())
				{
					foreach (Saxon.Api.XdmNode assertNode in item.Children())
					{
						if (assertNode.NodeName?.LocalName.Equals("failed-assert") == true)
						{
							// The flag is lower-cased, so "ERROR" and "error" both become errors;
							// any other flag, such as "fatal" or "warning", becomes a warning.
							string flag = assertNode?.GetAttributeValue("flag").Trim().ToLowerInvariant();
							string location = assertNode?.GetAttributeValue("location").Trim();
							if (flag != null)
							{
								string message = GetMessage(assertNode);
								// GetMessage output ends in "\n", so the location lands on the
								// next line. A null message concatenates as empty, leaving just "
								// (Location: ...)".
								if (!string.IsNullOrEmpty(location))
								{
									string xpath = SchematronLocation.ConvertClarkNotationToXPath(location);
									message = message + " (Location: " + xpath + ")";
								}
								if (flag.Equals("error"))
								{
									result.Errors.Add(message);
								}
								else
								{
									result.Warnings.Add(message);
								}
							}
						}
					}
				}
				memoryStream.Close();
			}
			catch (Exception ex)
			{
				// Any failure, including stylesheet compilation, becomes one error made of the
				// exception type name and its message.
				result.Errors.Add(ex.GetType().ToString() + ": " + ex.Message);
			}
			result.IsValid = result.Errors.Count == 0;
		}

		/// <summary>
		/// Builds "CODE: &lt;id&gt;, MESSAGE: &lt;text&gt;\n" from the id attribute and the first
		/// child named text, e.g. id "X1" with text " Bad " gives "CODE: X1, MESSAGE: Bad\n".
		/// Returns null when there is no such child.
		/// </summary>
		private string GetMessage(Saxon.Api.XdmNode node)
		{
			if (node == null)
			{
				return null;
			}
			IEnumerable<Saxon.Api.XdmNode> enumerable = node.Children();
			if (enumerable == null)
			{
				return null;
			}
			string attributeValue = node.GetAttributeValue("id").Trim();
			foreach (Saxon.Api.XdmNode item in enumerable)
			{
				if (item.NodeName.LocalName == "text")
				{
					return "CODE: " + attributeValue + ", MESSAGE: " + item.StringValue.Trim() + "\n";
				}
			}
			return null;
		}
	}
}

namespace ZatcaCLR
{
	public class SchematronSecondMiddleware : Middleware
	{
		public override void Execute(EInvoice invoice)
		{
			Result result = new Result("Validate KSA Schematron");
			invoice.Result.Steps.Add(result);
			// Same procedure as the EN step but with another stylesheet resource; the helper
			// methods below duplicate that class's code line for line.
			ValidateSchematrons(result, invoice, Utility.GetResourceString(1001, 100102));
			base.Execute(invoice);
		}

		private void ValidateSchematrons(Result result, EInvoice invoice, string xsl)
		{
			try
			{
				MemoryStream memoryStream = new MemoryStream();
				invoice.Document.Save(memoryStream);
				memoryStream.Flush();
				memoryStream.Position = 0L;
				Saxon.Api.Processor processor = new Saxon.Api.Processor();
				Saxon.Api.XsltCompiler xsltCompiler = processor.NewXsltCompiler();
				StringReader input = new StringReader(xsl);
				Saxon.Api.XsltTransformer xsltTransformer = xsltCompiler.Compile(input).Load();
				Saxon.Api.XdmDestination destination = new Saxon.Api.XdmDestination();
				xsltTransformer.SetInputStream(memoryStream, new Uri(Path.GetTempPath()));
				xsltTransformer.Run(destination);
				foreach (Saxon.Api.XdmNode item in destination.XdmNode.Children())
				{
					foreach (Saxon.Api.XdmNode assertNode in item.Children())
					{
						if (assertNode.NodeName?.LocalName.Equals("failed-assert") == true)
						{
							string flag = assertNode?.GetAttributeValue("flag").Trim().ToLowerInvariant();
							string location = assertNode?.GetAttributeValue("location").Trim();
							if (flag != null)
							{
								string message = GetMessage(assertNode);
								if (!string.IsNullOrEmpty(location))
								{
									string xpath = SchematronLocation.ConvertClarkNotationToXPath(location);
									message = message + " (Location: " + xpath + ")";
								}
								if (flag.Equals("error"))
								{
									result.Errors.Add(message);
								}
								else
								{
									result.Warnings.Add(message);
								}
							}
						}
					}
				}
				memoryStream.Close();
			}
			catch (Exception ex)
			{
				result.Errors.Add(ex.GetType().ToString() + ": " + ex.Message);
			}
			result.IsValid = result.Errors.Count == 0;
		}

		private string GetMessage(Saxon.Api.XdmNode node)
		{
			if (node == null)
			{
				return null;
			}
			IEnumerable<Saxon.Api.XdmNode> enumerable = node.Children();
			if (enumerable == null)
			{
				return null;
			}
			string attributeValue = node.GetAttributeValue("id").Trim();
			foreach (Saxon.Api.XdmNode item in enumerable)
			{
				if (item.NodeName.LocalName == "text")
				{
					return "CODE: " + attributeValue + ", MESSAGE: " + item.StringValue.Trim() + "\n";
				}
			}
			return null;
		}
	}
}

namespace ZatcaCLR
{
	public class JsonConvert
	{
		public static T Deserialize<T>(string jsonString)
		{
			// The string becomes bytes through Encoding.Default, the same encoding Serialize uses
			// to turn bytes back into text.
			MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(jsonString));
			// Reads dictionaries as plain JSON objects, e.g. {"a":1}, instead of arrays like
			// [{"Key":"a","Value":1}].
			DataContractJsonSerializerSettings settings = new DataContractJsonSerializerSettings
			{
				UseSimpleDictionaryFormat = true
			};
			return (T)new DataContractJsonSerializer(typeof(T), settings).ReadObject(stream);
		}

		public unsafe static T Deserialize<T>(sbyte* jsonString)
		{
			// The pointer must reference bytes ending in a zero byte, which marks the end of the
			// JSON text.
			return Deserialize<T>(new string(jsonString));
		}

		public static string Serialize(object obj)
		{
			// Uses the runtime type, so a derived object serializes with its own contract; a null
			// obj throws NullReferenceException here.
			DataContractJsonSerializer dataContractJsonSerializer = new DataContractJsonSerializer(obj.GetType());
			MemoryStream memoryStream = new MemoryStream();
			dataContractJsonSerializer.WriteObject(memoryStream, obj);
			return Encoding.Default.GetString(memoryStream.ToArray());
		}
	}
}
