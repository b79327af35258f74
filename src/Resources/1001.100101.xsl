<?xml version="1.0" encoding="UTF-8"?>
<!-- EN 16931 core rules: each failed rule becomes an svrl:failed-assert with id, flag, location and text. -->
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
          <xsl:with-param name="id">BR-02</xsl:with-param>
          <xsl:with-param name="test" select="normalize-space(cbc:ID) != ''"/>
          <xsl:with-param name="text">An invoice shall have an invoice number (cbc:ID).</xsl:with-param>
        </xsl:call-template>
        <xsl:call-template name="assert">
          <xsl:with-param name="id">BR-03</xsl:with-param>
          <xsl:with-param name="test" select="normalize-space(cbc:IssueDate) != ''"/>
          <xsl:with-param name="text">An invoice shall have an issue date (cbc:IssueDate).</xsl:with-param>
        </xsl:call-template>
        <xsl:call-template name="assert">
          <xsl:with-param name="id">BR-04</xsl:with-param>
          <xsl:with-param name="test" select="normalize-space(cbc:InvoiceTypeCode) != ''"/>
          <xsl:with-param name="text">An invoice shall have a type code (cbc:InvoiceTypeCode).</xsl:with-param>
        </xsl:call-template>
        <xsl:call-template name="assert">
          <xsl:with-param name="id">BR-05</xsl:with-param>
          <xsl:with-param name="test" select="normalize-space(cbc:DocumentCurrencyCode) != ''"/>
          <xsl:with-param name="text">An invoice shall have a currency code (cbc:DocumentCurrencyCode).</xsl:with-param>
        </xsl:call-template>
        <xsl:call-template name="assert">
          <xsl:with-param name="id">BR-06</xsl:with-param>
          <xsl:with-param name="test" select="normalize-space(cac:AccountingSupplierParty/cac:Party/cac:PartyLegalEntity/cbc:RegistrationName) != ''"/>
          <xsl:with-param name="text">An invoice shall have the seller's name.</xsl:with-param>
        </xsl:call-template>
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
