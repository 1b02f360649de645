// Dashboard pictures (CaptureScreenshotService, valdetor.Shared): the dashboard element drawn with html2canvas, as a
// PNG data URL at most `size` pixels wide and high ("data:," when the element is missing or empty).
function scaledDataUrl(canvas, size) {
    const scale = size ? Math.min(1, size / Math.max(canvas.width, canvas.height)) : 1;
    if (scale >= 1) {
        return canvas.toDataURL("image/png");
    }
    const scaled = document.createElement("canvas");
    scaled.width = Math.max(1, Math.round(canvas.width * scale));
    scaled.height = Math.max(1, Math.round(canvas.height * scale));
    scaled.getContext("2d").drawImage(canvas, 0, 0, scaled.width, scaled.height);
    return scaled.toDataURL("image/png");
}

async function captureDashboardAsBase64ImageById(elementId, size) {
    const element = document.getElementById(elementId);
    if (!element || !element.offsetWidth || !element.offsetHeight) {
        return "data:,";
    }
    // The whole dashboard, also the part scrolled out of view.
    const canvas = await html2canvas(element, {
        backgroundColor: "#ffffff", logging: false,
        width: element.scrollWidth, height: element.scrollHeight,
        windowWidth: element.scrollWidth, windowHeight: element.scrollHeight
    });
    return scaledDataUrl(canvas, size);
}
