// Loaded by every page (App); no function of it is called by the code through IJSRuntime or from markup, so it
// holds none.
