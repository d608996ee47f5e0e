<!--[Main]-->
<form id="f" name="f" method="post" action="/wizard">
<input type="hidden" name="cmd"><input type="hidden" name="r">
${list}
</form>
