<?xml version="1.0" encoding="utf-8"?>
<!-- The console's home page: the products whose load-ins the console has, from the list that
     ConsoleRootNode.CreateLoadinInfoDoc writes (ObvilixConsoleLoadins/ProductLoadinInfo, each
     value in a "value" attribute). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/ObvilixConsoleLoadins">
    <html>
      <head>
        <title>Obvilix Core Console</title>
      </head>
      <body style="font-family: Tahoma, Arial, sans-serif; font-size: 10pt">
        <h2>Obvilix Core Console</h2>
        <p>Installed products:</p>
        <xsl:apply-templates select="ProductLoadinInfo"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="ProductLoadinInfo">
    <div style="margin-bottom: 12pt">
      <xsl:if test="string(ImagePath/@value)">
        <img src="{ImagePath/@value}" alt="" style="float: left; margin-right: 8pt"/>
      </xsl:if>
      <b><xsl:value-of select="Name/@value"/></b>
      <xsl:text> </xsl:text>
      <xsl:value-of select="Version/@value"/>
      <xsl:if test="Motto">
        <div><i><xsl:value-of select="Motto/@value"/></i></div>
      </xsl:if>
      <xsl:for-each select="Description">
        <div><xsl:value-of select="@value"/></div>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
