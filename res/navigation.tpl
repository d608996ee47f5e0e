<!--[Begin]-->
<ul class="navigation">
<!--[Item]-->
<li class="${Class}"><a href="${Link}">${Caption}</a></li>
<!--[ItemSelected]-->
<li class="${Class} selected"><a href="${Link}">${Caption}</a></li>
<!--[End]-->
</ul>
