// Chunked, compressed file upload (FileUploadComponent, valdetor.Blazor.Components.CompressedFileUploader).
// Each chosen file goes to the server in chunks of chunkSizeInKB, zlib-compressed with pako when asked, with the
// headers that ChunksManager reads (x-file-guid, x-chunk-number, x-Base-Path, x-is-compressed, and x-md5-hash: the
// MD5 of the bytes sent, from crypto-js) posted to {apiUrl}/ReceiveFileChunk, threadCount at a time; then
// {apiUrl}/JoinChunks joins them (x-file-name, x-file-original-name). Progress and the finished file are reported to
// the FileUploadService reference (ReportFileUploadProgress, ReportFileReadyOnServer).
window.CFU = {
    TriggerFileSelect(input) {
        input.click();
    },

    ClearFiles(input) {
        input.value = "";
    },

    describe(input, baseFilePath, chunkSizeInKB) {
        return Array.from(input.files || []).map((file, index) => {
            const guid = crypto.randomUUID();
            return {
                fileFullName: baseFilePath ? `${baseFilePath}/${guid}/${file.name}` : file.name,
                fileOriginalName: file.name,
                fileSizeInBytes: file.size,
                chunksCount: chunkSizeInKB ? Math.max(1, Math.ceil(file.size / (chunkSizeInKB * 1024))) : 1,
                seq: index,
                errorMessage: null,
                guid: guid,
                percentProgress: 0,
                uploadStartDate: null
            };
        });
    },

    GetDescriptorsForSelectedFiles(input) {
        return this.describe(input, null, 0);
    },

    UploadFilesToServer(dotNetRef, input, allowedFileTypes, maxFileSizeInKB, chunkSizeInKB, threadCount, shouldCompress, apiUrl, baseFilePath) {
        const files = Array.from(input.files || []);
        const descriptors = this.describe(input, baseFilePath, chunkSizeInKB);
        descriptors.forEach((descriptor, index) => {
            if (maxFileSizeInKB && descriptor.fileSizeInBytes > maxFileSizeInKB * 1024) {
                descriptor.errorMessage = `The file is larger than ${maxFileSizeInKB} KB.`;
                return;
            }
            descriptor.uploadStartDate = new Date().toISOString();
            this.upload(dotNetRef, files[index], descriptor, chunkSizeInKB * 1024, threadCount || 1, shouldCompress, apiUrl, baseFilePath)
                .catch(error => console.error(`Upload of ${descriptor.fileOriginalName} failed`, error));
        });
        return descriptors;
    },

    async upload(dotNetRef, file, descriptor, chunkSize, threadCount, shouldCompress, apiUrl, baseFilePath) {
        let next = 0;
        let done = 0;
        const sendChunk = async number => {
            let bytes = new Uint8Array(await file.slice(number * chunkSize, (number + 1) * chunkSize).arrayBuffer());
            if (shouldCompress) {
                bytes = pako.deflate(bytes);
            }
            const response = await fetch(`${apiUrl}/ReceiveFileChunk`, {
                method: "POST",
                body: bytes,
                headers: {
                    "Content-Type": "application/octet-stream",
                    "x-Content-Length": String(bytes.length),
                    "x-file-guid": descriptor.guid,
                    "x-chunk-number": String(number),
                    "x-Base-Path": baseFilePath,
                    "x-is-compressed": String(!!shouldCompress),
                    "x-md5-hash": CryptoJS.MD5(CryptoJS.lib.WordArray.create(bytes)).toString()
                }
            });
            if (!response.ok) {
                throw new Error(`Chunk ${number} answered ${response.status}`);
            }
            done++;
            await dotNetRef.invokeMethodAsync("ReportFileUploadProgress", descriptor.fileOriginalName, descriptor.guid,
                Math.floor(100 * done / descriptor.chunksCount));
        };
        const worker = async () => {
            while (next < descriptor.chunksCount) {
                await sendChunk(next++);
            }
        };
        await Promise.all(Array.from({ length: Math.min(threadCount, descriptor.chunksCount) }, worker));
        const joined = await fetch(`${apiUrl}/JoinChunks`, {
            method: "POST",
            headers: {
                "x-file-guid": descriptor.guid,
                "x-file-name": descriptor.fileOriginalName,
                "x-file-original-name": descriptor.fileOriginalName,
                "x-Base-Path": baseFilePath
            }
        });
        if (!joined.ok) {
            throw new Error(`Joining the chunks answered ${joined.status}`);
        }
        await dotNetRef.invokeMethodAsync("ReportFileReadyOnServer", descriptor.fileOriginalName, descriptor.guid);
    }
};
