<!--[Image]-->
<img src="${link}" border="0"/>
<!--[NFO]-->
${nfo}
<!--[Verify]-->
${files}
<!--[Article]-->
<table class="info">
<tr><th>#{Web.from}</th><td>${from}</td></tr>
<tr><th>#{Web.subject}</th><td>${subject}</td></tr>
<tr><th>#{Web.date}</th><td>${date}</td></tr>
</table>
${text}
