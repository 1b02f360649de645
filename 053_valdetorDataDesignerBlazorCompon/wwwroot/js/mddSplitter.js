// Resizable two-panel splitter of the data designer (MddSplitter): dragging the bar sizes the first panel within
// the two minimum sizes; a collapsible splitter folds the first panel when it is dragged below the threshold,
// and toggleCollapse folds or restores it.
window.mddSplitter = {
    splitters: {},

    init(containerId, barId, panel1Id, panel2Id, orientation, panel1MinSize, panel2MinSize, collapsible, collapseThreshold) {
        const container = document.getElementById(containerId);
        const bar = document.getElementById(barId);
        const panel1 = document.getElementById(panel1Id);
        if (!container || !bar || !panel1) {
            return;
        }
        const vertical = orientation === "vertical";
        const s = { container, bar, panel1, vertical, collapsed: false, lastSize: null };
        const onMove = event => {
            const box = container.getBoundingClientRect();
            const total = vertical ? box.height : box.width;
            let size = vertical ? event.clientY - box.top : event.clientX - box.left;
            if (collapsible && size < collapseThreshold) {
                this.setCollapsed(s, true);
                return;
            }
            size = Math.max(panel1MinSize, Math.min(size, total - panel2MinSize));
            s.collapsed = false;
            panel1.style.display = "";
            panel1.style.flexBasis = size + "px";
        };
        const onUp = () => {
            document.removeEventListener("pointermove", onMove);
            document.removeEventListener("pointerup", onUp);
            document.body.style.userSelect = "";
        };
        s.onDown = event => {
            event.preventDefault();
            document.body.style.userSelect = "none";
            document.addEventListener("pointermove", onMove);
            document.addEventListener("pointerup", onUp);
        };
        bar.addEventListener("pointerdown", s.onDown);
        this.splitters[containerId] = s;
    },

    setCollapsed(s, collapsed) {
        if (collapsed && !s.collapsed) {
            s.lastSize = s.panel1.style.flexBasis;
        }
        s.collapsed = collapsed;
        s.panel1.style.display = collapsed ? "none" : "";
        if (!collapsed && s.lastSize) {
            s.panel1.style.flexBasis = s.lastSize;
        }
    },

    // Returns whether the first panel is now collapsed.
    toggleCollapse(containerId) {
        const s = this.splitters[containerId];
        if (!s) {
            return false;
        }
        this.setCollapsed(s, !s.collapsed);
        return s.collapsed;
    },

    dispose(containerId) {
        const s = this.splitters[containerId];
        if (s) {
            s.bar.removeEventListener("pointerdown", s.onDown);
            delete this.splitters[containerId];
        }
    }
};
