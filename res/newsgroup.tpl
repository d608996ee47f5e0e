<!--[Begin]-->
${viewTab}
<!--[Filegroups]-->
${linkPage}
${table}
<!--[Images]-->
${dateLinks}
${pageLinks}
${images}
<!--[ImagesEmpty]-->
<p>#{Newsgroup Tab.no_images}</p>
<!--[Files]-->
${linkPages}
<form id="f" name="f" method="post" action="">
<input type="hidden" name="cmd"><input type="hidden" name="r">
${files}
</form>
<!--[End]-->
