// Module that ExportDataJsInterop (valdetor.Studio.ExportData) imports: saves the streamed bytes as
// a file download in the browser, then calls back OnFileTransferFinished on the .NET side.
export async function downloadExportFile(fileName, contentStreamReference, dotNetRef) {
    const arrayBuffer = await contentStreamReference.arrayBuffer();
    const url = URL.createObjectURL(new Blob([arrayBuffer]));
    const anchor = document.createElement('a');
    anchor.href = url;
    anchor.download = fileName ?? '';
    anchor.click();
    anchor.remove();
    URL.revokeObjectURL(url);
    await dotNetRef.invokeMethodAsync('OnFileTransferFinished');
}
