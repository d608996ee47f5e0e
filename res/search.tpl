<!--[Main]-->
${searchType}
<form name="s" method="get" action="/search">
<input type="hidden" name="type" value="${type}">
<input type="text" name="q" value="${search}"> ${category}
<input type="submit" name="search" value="#{Toolbar.bSearch}">
</form>
<form id="f" name="f" method="post" action="">
<input type="hidden" name="cmd"><input type="hidden" name="r">
${results}
</form>
<!--[Image Search]-->
${searchType}
<form name="s" method="get" action="/search">
<input type="hidden" name="type" value="${type}">
<input type="text" name="q" value="${search}">
<input type="submit" name="search" value="#{Toolbar.bSearch}">
</form>
${results}
<!--[Image Search Results]-->
${paging}
${thumbnails}
<!--[No Results]-->
${contentBoxBegin}
<p>${no_results1}</p>
<p>${no_results2}</p>
<p>${no_results3}</p>
<p>${no_results4}</p>
${contentBoxEnd}
