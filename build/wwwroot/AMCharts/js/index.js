// Interop module of ExampleJsInterop (valdetor.AMCharts).
export function showPrompt(message) {
    return prompt(message, "");
}
