<!--[Main]-->
${list}
<!--[Subscribe]-->
<form id="f" name="f" method="post" action="/newsgroups">
${list}
<input type="submit" name="subscribe" value="#{Newsgroup Tab.bSubscribe}">
</form>
