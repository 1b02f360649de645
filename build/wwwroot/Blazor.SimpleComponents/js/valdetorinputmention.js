// Interop module of ValdetorInputMentionInterop (valdetor.Blazor.SimpleComponents).
export function getCaretIndex(elementId) {
    const element = document.getElementById(elementId);
    return element && typeof element.selectionStart === "number" ? element.selectionStart : null;
}
