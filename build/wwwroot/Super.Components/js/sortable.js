// Interop module of SuperDragInterop (valdetor.Super.Components).
// Needs SortableJS (npm sortablejs: the Sortable global) loaded by the host page.
export function createSortableElement(dotNetRef, elementId, options) {
    const element = document.getElementById(elementId);
    if (!element) {
        return;
    }
    Sortable.create(element, Object.assign({}, options, {
        onUpdate: event => dotNetRef.invokeMethodAsync("OnSortableListUpdated", {
            oldIndex: event.oldIndex,
            newIndex: event.newIndex
        })
    }));
}
