<?xml version="1.0" encoding="UTF-8"?>
<!-- The report Samples.xpt: the samples its query found, with the minimum weight asked. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:param name="MIN"/>
  <xsl:output method="html"/>
  <xsl:template match="/REPORT">
    <html><body>
      <h1><xsl:value-of select="@NAME"/> (over <xsl:value-of select="$MIN"/> g)</h1>
      <ul><xsl:for-each select="SAMPLE"><li><xsl:value-of select="@NAME"/></li></xsl:for-each></ul>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
