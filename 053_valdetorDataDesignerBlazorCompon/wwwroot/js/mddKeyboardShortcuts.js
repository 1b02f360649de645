// Document keyboard shortcuts of the data designer (MddKeyboardShortcuts): Ctrl+S saves the active tab,
// Ctrl+Shift+S saves all tabs (Cmd on macOS).
window.mddKeyboardShortcuts = {
    handler: null,

    register(dotNetRef) {
        this.dispose();
        this.handler = event => {
            if ((event.ctrlKey || event.metaKey) && event.key.toLowerCase() === "s") {
                event.preventDefault();
                dotNetRef.invokeMethodAsync(event.shiftKey ? "OnSaveAll" : "OnSave");
            }
        };
        document.addEventListener("keydown", this.handler);
    },

    // Enter without Shift sends in the chat inputs, so its default newline is suppressed; each
    // element is hooked once.
    preventEnterNewline(el) {
        if (el && !el.mddEnterHooked) {
            el.mddEnterHooked = true;
            el.addEventListener("keydown", e => { if (e.key === "Enter" && !e.shiftKey) e.preventDefault(); });
        }
    },

    dispose() {
        if (this.handler) {
            document.removeEventListener("keydown", this.handler);
            this.handler = null;
        }
    }
};
