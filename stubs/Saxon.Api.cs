// Stand-in for the Saxon.Api XSLT processor, which no served package provides here. It holds only the
// members the schematron steps call and runs the stylesheet with System.Xml.Xsl, so it reads XSLT 1.0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Saxon.Api
{
    public class Processor
    {
        public XsltCompiler NewXsltCompiler()
        {
            return new XsltCompiler();
        }
    }

    public class XsltCompiler
    {
        public XsltExecutable Compile(TextReader input)
        {
            var transform = new XslCompiledTransform();
            transform.Load(XmlReader.Create(input));
            return new XsltExecutable(transform);
        }
    }

    public class XsltExecutable
    {
        private readonly XslCompiledTransform transform;

        internal XsltExecutable(XslCompiledTransform transform)
        {
            this.transform = transform;
        }

        public XsltTransformer Load()
        {
            return new XsltTransformer(transform);
        }
    }

    public class XsltTransformer
    {
        private readonly XslCompiledTransform transform;
        private Stream input;
        private Uri baseUri;

        internal XsltTransformer(XslCompiledTransform transform)
        {
            this.transform = transform;
        }

        public void SetInputStream(Stream input, Uri baseUri)
        {
            this.input = input;
            this.baseUri = baseUri;
        }

        public void Run(XdmDestination destination)
        {
            var document = new XmlDocument();
            using (XmlWriter writer = document.CreateNavigator().AppendChild())
            {
                transform.Transform(XmlReader.Create(input, null, baseUri?.ToString()), writer);
            }
            destination.XdmNode = new XdmNode(document);
        }
    }

    public class XdmDestination
    {
        public XdmNode XdmNode { get; internal set; }
    }

    public class QName
    {
        public string LocalName { get; internal set; }
    }

    public class XdmNode
    {
        private readonly XmlNode node;

        internal XdmNode(XmlNode node)
        {
            this.node = node;
        }

        /// <summary>Null for a node without a name, such as text.</summary>
        public QName NodeName
        {
            get
            {
                // A processing instruction gets null here, whereas Saxon's NodeName gives its
                // target as the node name; for elements, attributes and text nodes the stub and
                // Saxon agree.
                return node is XmlElement || node is XmlAttribute ? new QName { LocalName = node.LocalName } : null;
            }
        }

        public string StringValue
        {
            get
            {
                return node.InnerText;
            }
        }

        public IEnumerable<XdmNode> Children()
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                yield return new XdmNode(child);
            }
        }

        /// <summary>Null when the attribute is absent.</summary>
        public string GetAttributeValue(string name)
        {
            return node.Attributes?[name]?.Value;
        }
    }
}
