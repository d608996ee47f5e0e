<!--[Main]-->
<form id="f" name="f" method="post" action="/transferlist">
<input type="hidden" name="cmd"><input type="hidden" name="r">
${list}
</form>
