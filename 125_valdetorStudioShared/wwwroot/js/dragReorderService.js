// Drag-and-drop reordering (DragReorderService, valdetor.Shared): makes a list sortable with SortableJS and reports
// each drop back as a SortableJSEvent (OnSortableListUpdated). Items name themselves by their data-id attribute.
function createSortableElement(dotNetRef, elementId, options) {
    const element = document.getElementById(elementId);
    if (!element) {
        return;
    }
    const sortable = Sortable.create(element, Object.assign({}, options, {
        onEnd: event => dotNetRef.invokeMethodAsync("OnSortableListUpdated", {
            listId: elementId,
            dataId: event.item.dataset.id || null,
            listData: sortable.toArray(),
            oldIndex: event.oldIndex,
            newIndex: event.newIndex,
            oldDraggableIndex: event.oldDraggableIndex,
            newDraggableIndex: event.newDraggableIndex
        })
    }));
}
