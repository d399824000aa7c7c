// Glue for the QrCode component (window.QrCode): puts the QR code image (a data: URL of a PNG) on the clipboard.
window.QrCode = {
    CopyImage: async function (dataUrl) {
        await navigator.clipboard.write([
            new ClipboardItem({ 'image/png': fetch(dataUrl).then(response => response.blob()) })
        ]);
    }
};
