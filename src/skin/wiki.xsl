<?xml version="1.0" encoding="utf-8"?>
<!-- The skin: turns the wikipage document of WikiSkinXml into an HTML page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="no"/>

  <xsl:template match="/wikipage">
    <html>
      <head>
        <title><xsl:value-of select="title"/></title>
        <style>a.new { color: #ba0000; } .diffdel { background: #fdd; } .diffins { background: #dfd; } .selected { font-weight: bold; }</style>
      </head>
      <body>
        <div id="p-logo">
          <a href="{wikilogo/href}"><img src="{wikilogo/imgsrc}" alt="logo"/></a>
        </div>
        <form id="searchform" action="{IndexPhpPath}" method="get">
          <input type="hidden" name="title" value="{SpecialSearch}"/>
          <input type="text" name="search"/>
          <input type="submit" value="Go"/>
        </form>
        <ul id="p-cactions"><xsl:apply-templates select="actions/menuitem"/></ul>
        <h1 class="firstHeading"><xsl:value-of select="title"/></h1>
        <div id="contentSub"><xsl:copy-of select="contentsub/node()"/></div>
        <div id="bodyContent"><xsl:copy-of select="content/node()"/></div>
        <xsl:apply-templates select="contentspecial/*"/>
        <h5><xsl:value-of select="toolsname"/></h5>
        <ul id="p-tb"><xsl:apply-templates select="tools/menuitem"/></ul>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="menuitem">
    <li id="{id}" class="{class}"><a href="{href}" title="{title}"><xsl:value-of select="name"/></a></li>
  </xsl:template>

  <xsl:template match="pageedit">
    <form id="editform" method="post" action="{submiturl}" enctype="multipart/form-data">
      <textarea name="wpTextbox1" rows="25" cols="80"><xsl:value-of select="pagetext"/></textarea>
      <br/>Summary: <input type="text" name="wpSummary" value="{summarytext}" size="60"/>
      <input type="hidden" name="wpSection" value="{sectionid}"/>
      <br/>
      <input type="submit" name="wpSave" value="Save page"/>
      <input type="submit" name="wpPreview" value="Show preview"/>
      <input type="submit" name="wpDiff" value="Show changes"/>
    </form>
  </xsl:template>

  <xsl:template match="article">
    <div id="wikiPreview"><xsl:copy-of select="content/node()"/></div>
  </xsl:template>

  <xsl:template match="pagediff">
    <table class="diff">
      <tr>
        <td>
          <xsl:if test="oldlink"><a href="{oldlink}">Revision as of <xsl:value-of select="olddate"/></a> (<a href="{oldsourcelink}">edit</a>)</xsl:if>
          <xsl:if test="previouslink"><br/><a href="{previouslink}">← Previous diff</a></xsl:if>
        </td>
        <td>
          <xsl:if test="newlink"><a href="{newlink}">Revision as of <xsl:value-of select="newdate"/></a> (<a href="{newsourcelink}">edit</a>)</xsl:if>
          <xsl:if test="nextlink"><br/><a href="{nextlink}">Next diff →</a></xsl:if>
        </td>
      </tr>
    </table>
    <div class="diffdata"><xsl:copy-of select="data/node()"/></div>
  </xsl:template>

  <xsl:template match="pagehistory">
    <ul id="pagehistory">
      <xsl:for-each select="pagehistorylist/pagehistoryitem">
        <li>
          (<a href="{comparecurrentlink}">cur</a>) (<a href="{comparepreviouslink}">prev</a>)
          <a href="{revisionlink}"><xsl:value-of select="editdatetime"/></a>
          <span class="history-user"><xsl:value-of select="author"/></span>
          <span class="comment"><xsl:value-of select="summary"/></span>
        </li>
      </xsl:for-each>
    </ul>
  </xsl:template>

  <xsl:template match="recentchanges">
    <xsl:for-each select="rcdays/rcday">
      <h4><xsl:value-of select="date"/></h4>
      <ul class="special">
        <xsl:for-each select="rcitem">
          <li>
            <xsl:value-of select="time"/><xsl:text> </xsl:text><a href="{link}"><xsl:value-of select="title"/></a> . .
            <span class="history-user"><xsl:value-of select="author"/></span>
            <span class="comment"><xsl:value-of select="summary"/></span>
          </li>
        </xsl:for-each>
      </ul>
    </xsl:for-each>
  </xsl:template>

  <xsl:template match="uploadform">
    <form id="upload" method="post" action="{uploadlink}" enctype="multipart/form-data">
      <input type="file" name="wpUploadFile"/>
      <input type="submit" value="Upload file"/>
    </form>
  </xsl:template>

  <xsl:template match="uploadok">
    <p class="uploadok">The file was uploaded.</p>
  </xsl:template>

  <xsl:template match="uploaderror">
    <p class="error">Upload error: the file is empty.</p>
  </xsl:template>
</xsl:stylesheet>
