<!--[Files]-->
<form id="f" name="f" method="post" action="">
<input type="hidden" name="cmd"><input type="hidden" name="r">
${files}
</form>
<!--[Comment]-->
<p><b>${user}</b> ${date}<br>${text}</p>
