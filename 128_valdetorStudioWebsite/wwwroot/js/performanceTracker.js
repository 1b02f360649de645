// Render timing of components (PerformanceTrackerService, valdetor.Shared): startTracking notes the time a
// component starts, endTracking reports the milliseconds since then to HandlePerformanceResult.
window.performanceTracker = {
    trackings: {},

    startTracking(componentId, componentName) {
        this.trackings[componentId] = { name: componentName, start: performance.now() };
    },

    endTracking(componentId, dotNetRef) {
        const tracking = this.trackings[componentId];
        if (!tracking) {
            return;
        }
        delete this.trackings[componentId];
        const duration = performance.now() - tracking.start;
        if (dotNetRef) {
            dotNetRef.invokeMethodAsync("HandlePerformanceResult", componentId, tracking.name, duration);
        }
    }
};
