// Interop module of ZoomJsInterop (valdetor.Super.ProcessMap): the scale at which the element,
// with the margin on each side, fits its parent.
export function zoomFit(elementId, margin) {
    const element = document.getElementById(elementId);
    if (!element || !element.parentElement) {
        return 1;
    }
    const parent = element.parentElement.getBoundingClientRect();
    const width = element.scrollWidth + 2 * margin;
    const height = element.scrollHeight + 2 * margin;
    if (!width || !height) {
        return 1;
    }
    return Math.min(parent.width / width, parent.height / height);
}
