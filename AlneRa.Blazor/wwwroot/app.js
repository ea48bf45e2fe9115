// Functions the components call through IJSRuntime.

// ArchiveEntryDisplay: saves a file that the server sends as a Base64 string.
window.downloadFileFromBytes = (fileName, mimeType, base64) => {
    const bytes = Uint8Array.from(atob(base64), c => c.charCodeAt(0));
    const blob = new Blob([bytes], { type: mimeType || "application/octet-stream" });
    const url = URL.createObjectURL(blob);
    const link = document.createElement("a");
    link.href = url;
    link.download = fileName ?? "";
    document.body.appendChild(link);
    link.click();
    link.remove();
    URL.revokeObjectURL(url);
};

// ImageViewer: centres the image in its container once it has loaded and returns the height it
// takes up, so the carousel can size itself.
window.centerImageAndGetHeight = async (container) => {
    if (!container) return 0;
    const image = container.querySelector("img");
    if (image && !image.complete) {
        await new Promise(resolve => {
            image.addEventListener("load", resolve, { once: true });
            image.addEventListener("error", resolve, { once: true });
        });
    }
    container.style.display = "flex";
    container.style.alignItems = "center";
    container.style.justifyContent = "center";
    return Math.round(image ? image.getBoundingClientRect().height : container.getBoundingClientRect().height);
};
