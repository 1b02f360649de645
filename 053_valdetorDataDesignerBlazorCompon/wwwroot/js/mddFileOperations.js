// File operations of the data designer: downloads (whole files as base64, or large databases in base64 chunks
// sent in order between startChunkedDownload and finishChunkedDownload), copying a path, scrolling the tab bar.
window.mddFileOperations = {
    chunks: null,

    save(fileName, blob) {
        const link = document.createElement("a");
        link.href = URL.createObjectURL(blob);
        link.download = fileName;
        document.body.appendChild(link);
        link.click();
        link.remove();
        setTimeout(() => URL.revokeObjectURL(link.href), 1000);
    },

    toBytes(base64) {
        return Uint8Array.from(atob(base64), ch => ch.charCodeAt(0));
    },

    downloadFile(fileName, base64) {
        this.save(fileName, new Blob([this.toBytes(base64)], { type: "application/octet-stream" }));
    },

    startChunkedDownload(fileName) {
        this.chunks = [];
    },

    appendChunk(base64) {
        if (this.chunks) {
            this.chunks.push(this.toBytes(base64));
        }
    },

    finishChunkedDownload(fileName) {
        if (this.chunks) {
            this.save(fileName, new Blob(this.chunks, { type: "application/octet-stream" }));
            this.chunks = null;
        }
    },

    copyToClipboard(text) {
        return navigator.clipboard.writeText(text);
    },

    // direction -1 scrolls the tab container left, 1 right, by most of its visible width.
    scrollTabContainer(container, direction) {
        if (container) {
            container.scrollBy({ left: direction * container.clientWidth * 0.8, behavior: "smooth" });
        }
    }
};

// The build dialog's log (MddBuildDialog) follows its newest line.
window.mddBuildLog = {
    scrollToBottom() {
        document.querySelectorAll(".mdd-build-log").forEach(log => log.scrollTop = log.scrollHeight);
    }
};
