<?xml version="1.0" encoding="utf-8"?>
<!-- A PC's data file as one line of the inventory CSV: its serial and computer name. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="utf-8" />
  <xsl:template match="/">
    <xsl:value-of select="/Data/Serial" />
    <xsl:text>,</xsl:text>
    <xsl:value-of select="/Data/Inventory/ComputerName" />
    <xsl:text>,</xsl:text>
  </xsl:template>
</xsl:stylesheet>
