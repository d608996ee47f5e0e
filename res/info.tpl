<!--[Main]-->
<h2>${appName} ${version}</h2>
<form name="s" method="get" action="/">
<input type="text" name="q"> ${category} <input type="submit" name="do_search" value="#{Toolbar.bSearch}">
</form>
<table class="info">
<tr><th>#{Web.account_status}</th><td>${accountStatus}</td></tr>
<tr><th>#{Web.size_received}</th><td>${sizeReceived}</td></tr>
<tr><th>#{Web.progress}</th><td>${progress}%</td></tr>
<tr><th>#{Web.size_left}</th><td>${sizeLeft}</td></tr>
<tr><th>#{Web.speed}</th><td>${speed}</td></tr>
<tr><th>#{Web.time_left}</th><td>${timeLeft}</td></tr>
</table>
