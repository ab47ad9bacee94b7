// Stand-in for the browser side of Syncfusion's grid export: saves the bytes that .NET sends as a download.
window.sfStubDownload = (fileName, contentType, bytes) => {
    const link = document.createElement('a');
    link.href = URL.createObjectURL(new Blob([bytes], { type: contentType }));
    link.download = fileName;
    document.body.appendChild(link);
    link.click();
    link.remove();
    setTimeout(() => URL.revokeObjectURL(link.href), 10000);
};
