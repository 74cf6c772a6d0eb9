// Client script of the TreeGrid server control, embedded in its assembly as a web resource.
// Each grid writes <ClientID>_NodesRelation (its nodes' td ids and expand states, nested as the
// tree is) and the data object named by ClientDataObjectID, whose members the functions here use.

// GetImageUrl indexes of the indicator for each line type: [collapsed, expanded].
var TreeGrid_IndicatorImages = { ' ': [4, 5], '-': [17, 18], 'r': [8, 9], 't': [11, 12], 'l': [14, 15] };

// The cell that holds a node's tree part: the td around one of its links or images.
function TreeGrid_NodeTd(element) {
    while (element.tagName != 'TD') {
        element = element.parentNode;
    }
    return element;
}

// The relation entry whose td id is tdId, searched through nodes and their children.
function TreeGrid_FindRelation(nodes, tdId) {
    for (var i = 0; i < nodes.length; i++) {
        if (nodes[i].i == tdId) {
            return nodes[i];
        }
        var found = TreeGrid_FindRelation(nodes[i].c, tdId);
        if (found) {
            return found;
        }
    }
    return null;
}

// Shows or hides the rows of children; a shown child that is expanded shows its own children.
function TreeGrid_ShowChildren(children, show) {
    for (var i = 0; i < children.length; i++) {
        document.getElementById(children[i].i).parentNode.style.display = show ? '' : 'none';
        TreeGrid_ShowChildren(children[i].c, show && children[i].e == 'e');
    }
}

function TreeGrid_SetIndicator(data, expandIndicator, lineType, expanded) {
    if (!expandIndicator) {
        return;
    }
    var img = (expandIndicator.tagName == 'IMG') ? expandIndicator : expandIndicator.getElementsByTagName('img')[0];
    img.src = data.images[TreeGrid_IndicatorImages[lineType][expanded ? 1 : 0]];
    img.alt = expanded ? data.collapseToolTip : data.expandToolTip;
}

// The expand state field holds one character a node, 'e' or 'c', at the node's index.
function TreeGrid_SetExpandState(data, index, state) {
    var field = document.getElementById(data.expandState);
    var value = field.value;
    while (value.length <= index) {
        value += 'c';
    }
    field.value = value.substring(0, index) + state + value.substring(index + 1);
}

function TreeGrid_ToggleNode(data, index, node, expandIndicator, lineType, nodes) {
    var relation = TreeGrid_FindRelation(nodes, TreeGrid_NodeTd(node).id);
    var expand = (relation.e != 'e');
    relation.e = expand ? 'e' : 'c';
    TreeGrid_ShowChildren(relation.c, expand);
    TreeGrid_SetIndicator(data, expandIndicator, lineType, expand);
    TreeGrid_SetExpandState(data, index, relation.e);
}

// Moves SelectedNodeStyle's classes to the clicked node at once; the link's postback then
// selects it on the server.
function TreeGrid_SelectNode(data, node, tdId) {
    var classes = data.selectedClass.split(' ');
    var previous = document.getElementById(data.selectedTd);
    for (var i = 0; i < classes.length; i++) {
        if (classes[i] != '') {
            if (previous) {
                previous.getElementsByTagName('div')[0].classList.remove(classes[i]);
            }
            document.getElementById(tdId).getElementsByTagName('div')[0].classList.add(classes[i]);
        }
    }
    data.selectedTd = tdId;
}

// Asks the server, through a client callback with the form's current fields, for the children
// of a populate-on-demand node.
function TreeGrid_PopulateNode(data, index, node, expandIndicator, nodeImage, lineType, path, databound, parentIsLast) {
    window.__theFormPostData = '';
    window.__theFormPostCollection = [];
    WebForm_InitCallback();
    var context = { data: data, index: index, node: node, expandIndicator: expandIndicator,
        lineType: lineType, path: path, lastIndex: data.lastIndex };
    data.populate(index + '|' + data.lastIndex + '|' + parentIsLast + '|' + path, context);
}

// The result is "nextIndex|relation of the children|their rows": the rows go in under the
// node, the relation under its entry, and the populate log keeps what to make again on the
// server at the next postback or callback.
function TreeGrid_PopulateNodeDone(result, context) {
    var data = context.data;
    var first = result.indexOf('|');
    var second = result.indexOf('|', first + 1);
    var td = TreeGrid_NodeTd(context.node);
    var row = td.parentNode;
    var holder = document.createElement('tbody');
    holder.innerHTML = result.substring(second + 1);
    while (holder.rows.length > 0) {
        row.parentNode.insertBefore(holder.rows[holder.rows.length - 1], row.nextSibling);
    }
    var relation = TreeGrid_FindRelation(window[data.relation].n, td.id);
    relation.c = JSON.parse(result.substring(first + 1, second)).n;
    relation.e = 'e';
    data.lastIndex = parseInt(result.substring(0, first), 10);
    TreeGrid_SetExpandState(data, context.index, 'e');
    var log = document.getElementById(data.populateLog);
    log.value += (log.value == '' ? '' : ',') + context.lastIndex + ':' + encodeURIComponent(context.path);
    TreeGrid_SetIndicator(data, context.expandIndicator, context.lineType, true);
    if (context.expandIndicator && context.expandIndicator.tagName == 'A') {
        context.expandIndicator.href = 'javascript:TreeGrid_ToggleNode(' + data.name + ',' + context.index +
            ",document.getElementById('" + context.node.id + "'),document.getElementById('" +
            context.expandIndicator.id + "'),'" + context.lineType + "'," + data.relation + '.n)';
    }
}

function TreeGrid_PopulateNodeError(message, context) {
    throw new Error('TreeGrid could not populate ' + context.path + ': ' + message);
}
