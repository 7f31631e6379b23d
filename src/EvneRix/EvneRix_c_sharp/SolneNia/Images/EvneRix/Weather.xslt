<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the web part's <Locations> into its weather tiles. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/Locations">
    <div id="MetroWeatherForcast" class="{@DisplayType}">
      <xsl:for-each select="Location">
        <div class="location" style="background:{Colour}">
          <xsl:if test="position() = 1">
            <xsl:attribute name="id">AEWeatherTile</xsl:attribute>
          </xsl:if>
          <div class="rb-today">
            <span class="climacon {WeatherCode}"></span>
            <div class="name"><xsl:value-of select="Name" /></div>
            <div class="temp"><xsl:value-of select="CurrentTemp" disable-output-escaping="yes" /></div>
          </div>
        </div>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
