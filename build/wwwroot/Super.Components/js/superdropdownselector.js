// Interop module of SuperDropdownSelector (valdetor.Super.Components): places the item list
// under the selector in a container on the document body, so no parent clips it.
export function positionSelectorList(selectorId, listId, containerId) {
    const selector = document.getElementById(selectorId);
    const list = document.getElementById(listId);
    if (!selector || !list) {
        return;
    }
    let container = document.getElementById(containerId);
    if (!container) {
        container = document.createElement("div");
        container.id = containerId;
        container.style.position = "absolute";
        container.style.zIndex = "1000";
        document.body.appendChild(container);
    }
    if (list.parentElement !== container) {
        container.appendChild(list);
    }
    const rect = selector.getBoundingClientRect();
    container.style.left = `${rect.left + window.scrollX}px`;
    container.style.top = `${rect.bottom + window.scrollY}px`;
    container.style.width = `${rect.width}px`;
}

export function disposeSelectorContainer(containerId, selectorId) {
    const container = document.getElementById(containerId);
    if (container) {
        container.remove();
    }
}

export function setSelectorFocus(selectorId) {
    const selector = document.getElementById(selectorId);
    const input = selector ? (selector.querySelector("input") || selector) : null;
    if (input) {
        input.focus();
    }
}
