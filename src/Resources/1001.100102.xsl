<?xml version="1.0" encoding="UTF-8"?>
<!-- KSA national rules: each failed rule becomes an svrl:failed-assert with id, flag, location and text. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:svrl="http://purl.oclc.org/dsdl/svrl"
    xmlns:inv="urn:oasis:names:specification:ubl:schema:xsd:Invoice-2"
    xmlns:cac="urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2"
    xmlns:cbc="urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2"
    exclude-result-prefixes="inv cac cbc">
  <xsl:template match="/">
    <svrl:schematron-output>
      <xsl:for-each select="inv:Invoice">
        <xsl:call-template name="assert">
          <xsl:with-param name="id">BR-KSA-03</xsl:with-param>
          <xsl:with-param name="test" select="normalize-space(cbc:UUID) != ''"/>
          <xsl:with-param name="text">An invoice shall have a unique identifier (cbc:UUID).</xsl:with-param>
        </xsl:call-template>
        <xsl:for-each select="cac:AccountingSupplierParty/cac:Party/cac:PartyTaxScheme/cbc:CompanyID">
          <xsl:call-template name="assert">
            <xsl:with-param name="id">BR-KSA-40</xsl:with-param>
            <xsl:with-param name="test" select="string-length(.) = 15 and translate(., '0123456789', '') = '' and starts-with(., '3') and substring(., 15) = '3'"/>
            <xsl:with-param name="text">The seller's VAT number shall have 15 digits, beginning and ending with 3.</xsl:with-param>
          </xsl:call-template>
        </xsl:for-each>
        <xsl:for-each select="cac:AccountingSupplierParty/cac:Party/cac:PostalAddress/cbc:BuildingNumber">
          <xsl:call-template name="assert">
            <xsl:with-param name="id">BR-KSA-37</xsl:with-param>
            <xsl:with-param name="flag">warning</xsl:with-param>
            <xsl:with-param name="test" select="string-length(.) = 4 and translate(., '0123456789', '') = ''"/>
            <xsl:with-param name="text">The seller's building number should have 4 digits.</xsl:with-param>
          </xsl:call-template>
        </xsl:for-each>
      </xsl:for-each>
    </svrl:schematron-output>
  </xsl:template>

  <xsl:template name="assert">
    <xsl:param name="id"/>
    <xsl:param name="flag">error</xsl:param>
    <xsl:param name="test"/>
    <xsl:param name="text"/>
    <xsl:if test="not($test)">
      <svrl:failed-assert id="{$id}" flag="{$flag}">
        <xsl:attribute name="location">
          <xsl:apply-templates select="." mode="location"/>
        </xsl:attribute>
        <svrl:text><xsl:value-of select="$text"/></svrl:text>
      </svrl:failed-assert>
    </xsl:if>
  </xsl:template>

  <!-- The node's path as /Q{namespace}name[position] steps. -->
  <xsl:template match="*" mode="location">
    <xsl:apply-templates select="parent::*" mode="location"/>
    <xsl:value-of select="concat('/Q{', namespace-uri(), '}', local-name(), '[', 1 + count(preceding-sibling::*[local-name() = local-name(current()) and namespace-uri() = namespace-uri(current())]), ']')"/>
  </xsl:template>
</xsl:stylesheet>
