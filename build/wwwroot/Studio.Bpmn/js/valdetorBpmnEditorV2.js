// Interop module of the ValdetorBpmnEditorV2 component (valdetor.Studio.Bpmn).
// Needs bpmn-js (npm bpmn-js: the BpmnJS modeler global and its css) loaded by the host page;
// autoLayout also uses bpmn-auto-layout (npm bpmn-auto-layout: BpmnAutoLayout global) when present.
const editors = new Map();

const EMPTY_DIAGRAM = `<?xml version="1.0" encoding="UTF-8"?>
<bpmn:definitions xmlns:bpmn="http://www.omg.org/spec/BPMN/20100524/MODEL" xmlns:bpmndi="http://www.omg.org/spec/BPMN/20100524/DI" xmlns:dc="http://www.omg.org/spec/DD/20100524/DC" id="Definitions_1" targetNamespace="http://bpmn.io/schema/bpmn">
  <bpmn:process id="Process_1" isExecutable="false">
    <bpmn:startEvent id="StartEvent_1" />
  </bpmn:process>
  <bpmndi:BPMNDiagram id="BPMNDiagram_1">
    <bpmndi:BPMNPlane id="BPMNPlane_1" bpmnElement="Process_1">
      <bpmndi:BPMNShape id="StartEvent_1_di" bpmnElement="StartEvent_1">
        <dc:Bounds x="180" y="160" width="36" height="36" />
      </bpmndi:BPMNShape>
    </bpmndi:BPMNPlane>
  </bpmndi:BPMNDiagram>
</bpmn:definitions>`;

function editorFor(selector, options) {
    dispose(selector);
    const container = document.querySelector(selector);
    const opts = options || {};
    const editor = new BpmnJS({ container: container });
    container.classList.toggle("bpmn-no-palette", opts.palette === false);
    container.classList.toggle("bpmn-readonly", opts.readonly === true);
    editors.set(selector, { editor: editor, options: opts });
    return editor;
}

function fit(editor, options) {
    const canvas = editor.get("canvas");
    canvas.zoom("fit-viewport");
    if (options && options.maxAutoFitZoom && canvas.zoom() > options.maxAutoFitZoom) {
        canvas.zoom(options.maxAutoFitZoom);
    }
}

export async function loadDiagram(xml, selector, options) {
    const editor = editorFor(selector, options);
    await editor.importXML(xml);
    fit(editor, options);
}

export async function createNewDiagram(selector, options) {
    await loadDiagram(EMPTY_DIAGRAM, selector, options);
}

export async function getXml(selector) {
    const entry = editors.get(selector);
    if (!entry) {
        return null;
    }
    const result = await entry.editor.saveXML({ format: true });
    return result.xml;
}

export async function saveDiagram(selector, fileName) {
    const xml = await getXml(selector);
    if (xml == null) {
        return;
    }
    const link = document.createElement("a");
    link.href = URL.createObjectURL(new Blob([xml], { type: "application/xml" }));
    link.download = fileName || "diagram.bpmn";
    link.click();
    URL.revokeObjectURL(link.href);
}

export async function autoLayout(selector) {
    const entry = editors.get(selector);
    if (!entry || typeof BpmnAutoLayout === "undefined") {
        return false;
    }
    const xml = await getXml(selector);
    const laidOut = await BpmnAutoLayout.layoutProcess(xml);
    await entry.editor.importXML(laidOut);
    fit(entry.editor, entry.options);
    return true;
}

function zoomBy(selector, step) {
    const entry = editors.get(selector);
    if (entry) {
        const canvas = entry.editor.get("canvas");
        canvas.zoom(canvas.zoom() + step);
    }
}

export function zoomIn(selector) { zoomBy(selector, 0.1); }

export function zoomOut(selector) { zoomBy(selector, -0.1); }

export function zoomReset(selector) {
    const entry = editors.get(selector);
    if (entry) {
        fit(entry.editor, entry.options);
    }
}

export function dispose(selector) {
    const entry = editors.get(selector);
    if (entry) {
        entry.editor.destroy();
        editors.delete(selector);
    }
}
