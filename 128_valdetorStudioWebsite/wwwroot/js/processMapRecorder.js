// Video of the process map's flow animation (ValdetorProcessMap, valdetor.BlockViews). The C# side steps the
// simulation one frame at a time and calls captureFrame after each render; each frame is drawn (html2canvas) onto
// a canvas whose stream a MediaRecorder writes to WebM.
window.processMapRecorder = {
    state: null,

    startRecording(containerId, dotNetRef, options) {
        const container = document.getElementById(containerId);
        if (!container || typeof MediaRecorder === "undefined") {
            return false;
        }
        const rect = container.getBoundingClientRect();
        const canvas = document.createElement("canvas");
        canvas.width = Math.max(2, Math.round(rect.width));
        canvas.height = Math.max(2, Math.round(rect.height));
        const fps = options && options.fps ? options.fps : 30;
        const chunks = [];
        const recorder = new MediaRecorder(canvas.captureStream(fps), { mimeType: "video/webm" });
        recorder.ondataavailable = event => { if (event.data.size > 0) { chunks.push(event.data); } };
        recorder.start();
        this.state = {
            container, canvas, recorder, chunks, dotNetRef, fps,
            totalFrames: options && options.totalFrames ? options.totalFrames : 0,
            frameCount: 0, stopRequested: false, startedAt: performance.now()
        };
        return true;
    },

    async captureFrame(frame) {
        const s = this.state;
        if (!s || s.stopRequested) {
            return false;
        }
        try {
            const image = await html2canvas(s.container, { backgroundColor: "#ffffff", logging: false });
            const context = s.canvas.getContext("2d");
            context.fillStyle = "#ffffff";
            context.fillRect(0, 0, s.canvas.width, s.canvas.height);
            context.drawImage(image, 0, 0, s.canvas.width, s.canvas.height);
        } catch (e) {
            return false;
        }
        s.frameCount++;
        await new Promise(resolve => setTimeout(resolve, 1000 / s.fps));
        if (s.dotNetRef && s.totalFrames) {
            s.dotNetRef.invokeMethodAsync("OnRecordingProgress", Math.round(100 * frame / s.totalFrames), frame, s.totalFrames);
        }
        return true;
    },

    requestStop() {
        if (this.state) {
            this.state.stopRequested = true;
        }
    },

    isStopRequested() {
        return !!(this.state && this.state.stopRequested);
    },

    finalizeRecording() {
        const s = this.state;
        this.state = null;
        if (!s) {
            return { blobUrl: null, frameCount: 0, duration: 0 };
        }
        return new Promise(resolve => {
            s.recorder.onstop = () => {
                const blob = new Blob(s.chunks, { type: "video/webm" });
                resolve({
                    blobUrl: blob.size > 0 ? URL.createObjectURL(blob) : null,
                    frameCount: s.frameCount,
                    duration: (performance.now() - s.startedAt) / 1000
                });
            };
            s.recorder.stop();
        });
    },

    downloadVideo(blobUrl, fileName) {
        const link = document.createElement("a");
        link.href = blobUrl;
        link.download = fileName;
        document.body.appendChild(link);
        link.click();
        link.remove();
        setTimeout(() => URL.revokeObjectURL(blobUrl), 1000);
    },

    cancelRecording() {
        const s = this.state;
        this.state = null;
        if (s && s.recorder.state !== "inactive") {
            s.recorder.stop();
        }
    }
};
