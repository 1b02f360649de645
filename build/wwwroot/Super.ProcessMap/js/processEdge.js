// Interop module of ProcessEdgeInterop (valdetor.Super.ProcessMap): measures the port elements
// of each connection, relative to the map container and without the container's zoom.
function measure(element, container) {
    if (!element) {
        return null;
    }
    const box = container.getBoundingClientRect();
    const scale = container.offsetWidth ? box.width / container.offsetWidth : 1;
    const rect = element.getBoundingClientRect();
    return {
        top: (rect.top - box.top) / scale,
        left: (rect.left - box.left) / scale,
        right: (rect.right - box.left) / scale,
        bottom: (rect.bottom - box.top) / scale
    };
}

export function initializeEdges(processMapId, containerId, connections, portElementIdPrefix) {
    const container = document.getElementById(containerId);
    if (!container) {
        return [];
    }
    // The node component names each port element prefix + port id + "_" + process map id.
    const port = id => document.getElementById(portElementIdPrefix + id + "_" + processMapId);
    return (connections || []).map(connection => Object.assign({}, connection, {
        inPortPosition: measure(port(connection.inPortId), container),
        outPortPosition: measure(port(connection.outPortId), container)
    }));
}

export function disposeEdges(elementId) {
    const container = document.getElementById(elementId);
    if (container) {
        container.querySelectorAll("svg path").forEach(path => path.removeAttribute("d"));
    }
}
