<?xml version="1.0" encoding="UTF-8"?>
<!-- One sample as HTML (the STYLESHEET of the model's SAMPLE). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html"/>
  <xsl:template match="/SAMPLE">
    <html><body><h1><xsl:value-of select="@NAME"/></h1><p><xsl:value-of select="@WEIGHT"/> g</p></body></html>
  </xsl:template>
</xsl:stylesheet>
