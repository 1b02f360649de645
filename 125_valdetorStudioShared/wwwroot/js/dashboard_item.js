// Picture of one dashboard item or other element (CaptureScreenshotService.GetElementAsBase64Image): the element as
// it shows, as a PNG data URL at most `size` pixels wide and high ("data:," when missing or empty). Uses
// scaledDataUrl of dashboard_export.js.
async function captureElementAsBase64ImageById(elementId, size) {
    const element = document.getElementById(elementId);
    if (!element || !element.offsetWidth || !element.offsetHeight) {
        return "data:,";
    }
    const canvas = await html2canvas(element, { backgroundColor: null, logging: false });
    return scaledDataUrl(canvas, size);
}
