<?xml version="1.0" encoding="UTF-8"?>
<!-- Copies the invoice less its signature parts and QR, the part that the invoice hash covers. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:ext="urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2"
    xmlns:cac="urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"
    xmlns:cbc="urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2">
  <xsl:output method="xml" omit-xml-declaration="yes" encoding="UTF-8"/>
  <xsl:template match="node() | @*">
    <xsl:copy>
      <xsl:apply-templates select="node() | @*"/>
    </xsl:copy>
  </xsl:template>
  <xsl:template match="ext:UBLExtensions"/>
  <xsl:template match="cac:Signature"/>
  <xsl:template match="cac:AdditionalDocumentReference[cbc:ID = 'QR']"/>
</xsl:stylesheet>
