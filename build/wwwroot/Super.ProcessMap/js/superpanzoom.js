// Interop module of PanZoomJsInterop (valdetor.Super.ProcessMap), over @panzoom/panzoom (npm), which the web site
// serves beside the module's other path.
import Panzoom from "../../../valdetor.Super.ProcessMap/js/panzoom.es.js";
const instances = new Map();

export function initializePanZoom(elementId) {
    disposePanZoom(elementId);
    const element = document.getElementById(elementId);
    if (!element) {
        return;
    }
    const panzoom = Panzoom(element, { canvas: true, excludeClass: "panzoom-exclude", contain: "outside", maxScale: 5 });
    const wheel = event => panzoom.zoomWithWheel(event);
    element.parentElement.addEventListener("wheel", wheel);
    instances.set(elementId, { panzoom: panzoom, element: element, wheel: wheel });
}

export function panZoomIn(elementId) {
    const entry = instances.get(elementId);
    if (entry) { entry.panzoom.zoomIn(); }
}

export function panZoomOut(elementId) {
    const entry = instances.get(elementId);
    if (entry) { entry.panzoom.zoomOut(); }
}

export function panZoomReset(elementId) {
    const entry = instances.get(elementId);
    if (entry) { entry.panzoom.reset(); }
}

export function panZoomUnContain(elementId) {
    const entry = instances.get(elementId);
    if (entry) { entry.panzoom.setOptions({ contain: undefined }); }
}

export function disposePanZoom(elementId) {
    const entry = instances.get(elementId);
    if (entry) {
        entry.element.parentElement.removeEventListener("wheel", entry.wheel);
        entry.panzoom.destroy();
        instances.delete(elementId);
    }
}
