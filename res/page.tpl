<!--[Header]-->
<!DOCTYPE html>
${htmlTag}
<head>
<meta charset="utf-8">
<title>${WindowTitle}</title>
<link rel="stylesheet" type="text/css" href="@{res}style.css">
<script type="text/javascript" src="@{res}script.js"></script>
${rssLink}
</head>
<body>
${Navigation}
<h1>${PageTitle}</h1>
${Toolbar}
<div class="content">
<!--[Footer]-->
</div>
</body>
</html>
<!--[ContentBoxBegin]-->
<div class="box">
<!--[ContentBoxEnd]-->
</div>
<!--[ContentBoxFiller]-->
<div class="filler"></div>
