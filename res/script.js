// Commands of the toolbars: article commands ("article.download") go to /cmd/ and come back
// here; the others are posted to the page itself as "cmd". The form "f" holds the checkboxes "ID".
function doCmd(cmd) {
  var f = document.f;
  if (cmd.indexOf('.') != -1) {
    f.action = '/cmd/' + cmd;
    f.r.value = location.pathname + location.search;
  } else {
    f.cmd.value = cmd;
  }
  f.submit();
}

function boxes(ids) {
  if (!ids) return [];
  return ids.length == undefined ? [ids] : ids;
}

function checkAll(ids) {
  var list = boxes(ids), on = false;
  for (var i = 0; i < list.length; i++) if (!list[i].checked) on = true;
  for (var i = 0; i < list.length; i++) list[i].checked = on;
}

// Checks every box between the first and the last checked one.
function checkRange(ids) {
  var list = boxes(ids), first = -1, last = -1;
  for (var i = 0; i < list.length; i++) if (list[i].checked) { if (first == -1) first = i; last = i; }
  for (var i = first; i >= 0 && i <= last; i++) list[i].checked = true;
}

// The search type tabs: the same query as file groups, files or images.
function switchView(type) {
  var q = document.s.q.value;
  location.href = '/search?type=' + type + '&q=' + encodeURIComponent(q) + (q ? '&search' : '');
}
