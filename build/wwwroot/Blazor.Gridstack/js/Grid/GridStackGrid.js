// Interop module of the GridStackGrid component (valdetor.Blazor.Gridstack).
// Uses gridstack (npm gridstack): its bundle, imported here, sets the GridStack global; the host page loads its css.
import "../../../../valdetor.Blazor.Gridstack/js/gridstack-all.js";
const grids = new Map();

function toOptions(node) {
    return { id: node.id, x: node.x, y: node.y, w: node.w, h: node.h };
}

export function initGrid(container, options, dotNetRef) {
    disposeGrid(container);
    const grid = GridStack.init(options || {}, container);
    grids.set(container, grid);
    grid.on("change", (event, items) => {
        dotNetRef.invokeMethodAsync("OnGridItemsChanged", (items || []).map(toOptions));
    });
    grid.on("resizestop", (event, element) => {
        dotNetRef.invokeMethodAsync("OnGridItemResized", toOptions(element.gridstackNode));
    });
}

export function setStaticMode(isStatic, container) {
    const grid = grids.get(container);
    if (grid) {
        grid.setStatic(isStatic);
    }
}

export function makeWidget(id, container) {
    const grid = grids.get(container);
    const element = document.getElementById(id);
    if (grid && element) {
        grid.makeWidget(element);
    }
}

export function removeWidget(id, container) {
    const grid = grids.get(container);
    const element = document.getElementById(id);
    if (grid && element) {
        grid.removeWidget(element, false);
    }
}

export function updateItem(id, container) {
    const grid = grids.get(container);
    const element = document.getElementById(id);
    if (grid && element) {
        grid.update(element, {
            x: Number(element.getAttribute("gs-x")), y: Number(element.getAttribute("gs-y")),
            w: Number(element.getAttribute("gs-w")), h: Number(element.getAttribute("gs-h"))
        });
    }
}

export function updateGrid(ids, container) {
    (ids || []).forEach(id => updateItem(id, container));
}

export function disposeGrid(container) {
    const grid = grids.get(container);
    if (grid) {
        grid.destroy(false);
        grids.delete(container);
    }
}
