<?xml version="1.0" encoding="utf-8"?>
<!-- Shows Documentation/Config.xml as a page: each section under its heading, each element with its attributes and text; the link strings come out as links. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:strip-space elements="*" />

  <xsl:template match="/ServerConfig">
    <html>
      <head>
        <title>Configuration of <xsl:value-of select="@Datasource" /></title>
        <style>div { margin-left: 1.5em; } h2 { border-bottom: 1px solid gray; } i { color: gray; }</style>
      </head>
      <body>
        <h1>Configuration of <xsl:value-of select="@Datasource" /> on <xsl:value-of select="@Date" /></h1>
        <xsl:for-each select="*">
          <h2><xsl:value-of select="local-name()" /><xsl:text> </xsl:text><xsl:value-of select="@Name" /></h2>
          <xsl:apply-templates select="*" />
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*">
    <div>
      <b><xsl:value-of select="local-name()" /></b>
      <xsl:for-each select="@*">
        <xsl:text> </xsl:text><i><xsl:value-of select="local-name()" />:</i><xsl:text> </xsl:text>
        <xsl:value-of select="." disable-output-escaping="yes" />
      </xsl:for-each>
      <xsl:if test="text()">
        <xsl:text>: </xsl:text><xsl:value-of select="." disable-output-escaping="yes" />
      </xsl:if>
      <xsl:apply-templates select="*" />
    </div>
  </xsl:template>
</xsl:stylesheet>
