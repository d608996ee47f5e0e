<!--[Main]-->
<form method="post" action="/settings">
#{Config: Web.theme} ${theme}
<input type="submit" name="save" value="#{Config.ok}">
</form>
