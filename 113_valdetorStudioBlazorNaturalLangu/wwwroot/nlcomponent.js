// Natural-language sentence components (valdetor.Studio.Blazor.NaturalLanguageComponents).

// NaturalLanguageSelector: the select is as wide as its chosen option's text, measured in the hidden one-option
// select with the same font (bold italic when the pick was changed).
function setSelectorWidth(selector, hiddenSelector, updated) {
    if (!selector || !hiddenSelector || selector.selectedIndex < 0) {
        return;
    }
    const option = hiddenSelector.options[0];
    option.textContent = selector.options[selector.selectedIndex].textContent;
    const style = getComputedStyle(selector);
    hiddenSelector.style.font = style.font;
    hiddenSelector.style.fontWeight = updated ? "600" : style.fontWeight;
    hiddenSelector.style.fontStyle = updated ? "italic" : style.fontStyle;
    hiddenSelector.style.padding = style.padding;
    hiddenSelector.style.display = "inline-block";
    hiddenSelector.style.visibility = "hidden";
    hiddenSelector.style.position = "absolute";
    const width = hiddenSelector.offsetWidth;
    hiddenSelector.style.display = "none";
    selector.style.width = width + "px";
}
