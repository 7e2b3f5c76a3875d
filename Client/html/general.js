// Functions that GeneralJs calls through HtmlDocument.InvokeScript; each works on the element with the given id.

function General_IsInside(node, elem) {
  while (node != null) {
    if (node == elem) return true;
    node = node.parentNode;
  }
  return false;
}

// The current selection when it lies inside elem, else a caret at the end of elem.
function General_GetRange(elem) {
  var sel = window.getSelection();
  if (sel.rangeCount > 0 && General_IsInside(sel.getRangeAt(0).commonAncestorContainer, elem)) {
    return sel.getRangeAt(0);
  }
  var range = document.createRange();
  range.selectNodeContents(elem);
  range.collapse(false);
  return range;
}

function General_GetSelectedTextFromElement(id) {
  var sel = window.getSelection();
  if (sel.rangeCount == 0 || !General_IsInside(sel.getRangeAt(0).commonAncestorContainer, document.getElementById(id))) {
    return "";
  }
  return sel.getRangeAt(0).toString();
}

function General_OverwriteSelectedTextOfElement(id, text) {
  var range = General_GetRange(document.getElementById(id));
  range.deleteContents();
  var node = document.createTextNode(text);
  range.insertNode(node);
  range.setStartAfter(node);
  range.collapse(true);
  var sel = window.getSelection();
  sel.removeAllRanges();
  sel.addRange(range);
}

// Finds the text node and offset of the character offset within elem.
function General_FindPosition(elem, offset) {
  var walker = document.createTreeWalker(elem, NodeFilter.SHOW_TEXT, null, false);
  var last = null;
  while (walker.nextNode()) {
    last = walker.currentNode;
    if (offset <= last.length) return { node: last, offset: offset };
    offset -= last.length;
  }
  return last == null ? { node: elem, offset: 0 } : { node: last, offset: last.length };
}

function General_SetTextSelection(id, start, end) {
  var elem = document.getElementById(id);
  elem.focus();
  var from = General_FindPosition(elem, start);
  var to = General_FindPosition(elem, end);
  var range = document.createRange();
  range.setStart(from.node, from.offset);
  range.setEnd(to.node, to.offset);
  var sel = window.getSelection();
  sel.removeAllRanges();
  sel.addRange(range);
}

// The password spy: switches the password field between hidden and shown.
function General_SwitchPasswordVisibility(id) {
  var elem = document.getElementById(id);
  elem.type = elem.type == "password" ? "text" : "password";
}
