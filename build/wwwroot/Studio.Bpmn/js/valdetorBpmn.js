// Interop module of BPMNIOJsInterop (valdetor.Studio.Bpmn): modeler and viewer on one container.
// Needs bpmn-js (npm bpmn-js: BpmnJS modeler global; the viewer uses it read-only) loaded by the
// host page; autoLayout uses bpmn-auto-layout (BpmnAutoLayout global) when present.
import * as editor from "./valdetorBpmnEditorV2.js";

async function load(xml, selector, autoLayout, readonly) {
    await editor.loadDiagram(xml, selector, { palette: !readonly, readonly: readonly });
    if (autoLayout) {
        await editor.autoLayout(selector);
    }
}

export async function loadModelerDiagram(xml, selector, autoLayout) {
    await load(xml, selector, autoLayout, false);
}

export async function loadViewerDiagram(xml, selector, autoLayout) {
    await load(xml, selector, autoLayout, true);
}

export async function createNewDiagram(selector) {
    await editor.createNewDiagram(selector, {});
}

export async function saveDiagram(selector, fileName) {
    await editor.saveDiagram(selector, fileName);
}

export function zoomIn(selector) { editor.zoomIn(selector); }

export function zoomOut(selector) { editor.zoomOut(selector); }

export function zoomReset(selector) { editor.zoomReset(selector); }
