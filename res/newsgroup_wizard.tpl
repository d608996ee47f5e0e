<!--[Main]-->
${contentBoxBegin}
<form method="post" action="/newsgroup_wizard">
${list}
<input type="submit" name="import_newsgroups" value="#{Newsgroup Wizard.bImport}">
</form>
${contentBoxEnd}
<!--[ListBegin]-->
<ul class="categories">
<!--[ListItem]-->
<li><input type="checkbox" name="ID" value="${id}" id="cat${id}"><label for="cat${id}"><img src="@{res}${icon}" border="0"/> ${name}</label></li>
<!--[ListEnd]-->
</ul>
