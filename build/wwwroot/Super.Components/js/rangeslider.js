// Interop module of SuperMultiRangeSlider (valdetor.Super.Components): reports each input's value.
export function getInputValue(element, dotNetRef) {
    const inputs = element && element.tagName === "INPUT" ? [element] : Array.from(element.querySelectorAll("input"));
    inputs.forEach(input => input.addEventListener("input",
        () => dotNetRef.invokeMethodAsync("OnValueChange", input.id, input.value)));
}
