using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace ZatcaCLR
{
    public static class Utility
    {
        /// <summary>
        /// Resources are embedded under the name "type.id", for example 1000.100001 for the first schema.
        /// </summary>
        public static Stream GetResourceStream(int type, int id)
        {
            return typeof(Utility).Assembly.GetManifestResourceStream(type + "." + id);
        }

        public static string GetResourceString(int type, int id)
        {
            using (var reader = new StreamReader(GetResourceStream(type, id)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Runs the XSLT 1.0 stylesheet on the document; the output follows the stylesheet's xsl:output.
        /// </summary>
        public static string ApplyXSLT(string xml, string xsl)
        {
            var transform = new XslCompiledTransform();
            transform.Load(XmlReader.Create(new StringReader(xsl)));
            var output = new StringWriter();
            transform.Transform(XmlReader.Create(new StringReader(xml)), null, output);
            return output.ToString();
        }

        /// <summary>
        /// The inverse of ValidateQRCodeMiddleware.ReadTag and ReadLength: the tag in groups of 7 bits,
        /// high bit set on all but the last; the length in one byte below 0x80, else 0x80 plus the count
        /// of the big-endian length bytes that follow; then the value.
        /// </summary>
        public static byte[] WriteTLV(uint tag, byte[] value)
        {
            var bytes = new List<byte>();
            for (int shift = 28; shift > 0; shift -= 7)
            {
                if ((tag >> shift) != 0)
                {
                    bytes.Add((byte)(0x80 | ((tag >> shift) & 0x7F)));
                }
            }
            bytes.Add((byte)(tag & 0x7F));
            if (value.Length < 0x80)
            {
                bytes.Add((byte)value.Length);
            }
            else
            {
                var length = new List<byte>();
                for (int rest = value.Length; rest > 0; rest >>= 8)
                {
                    length.Insert(0, (byte)rest);
                }
                bytes.Add((byte)(0x80 | length.Count));
                bytes.AddRange(length);
            }
            bytes.AddRange(value);
            return bytes.ToArray();
        }
    }
}
