// Global function SimpleFileInput (valdetor.Blazor.SimpleComponents) calls; the host page loads
// this file with a script tag.
window.fileInputClick = function (fileInputId) {
    const input = document.getElementById(fileInputId);
    if (input) {
        input.click();
    }
};
