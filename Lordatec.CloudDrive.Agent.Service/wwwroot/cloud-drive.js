// The service's own window functions, called through IJSRuntime (CreateKeyView and CustomBackupsView
// also emit them as inline <script> markup, which the browser does not run when Blazor inserts it).

// Setup/CreateKeyView: saves the content under the file name, as a download of the browser.
function BlazorDownloadFile(filename, contentType, content) {
  const file = new File([content], filename, { type: contentType });
  const exportUrl = URL.createObjectURL(file);
  try {
    const a = document.createElement('a');
    a.href = exportUrl;
    a.download = filename;
    a.target = '_self';
    a.click();
    a.remove();
  } finally {
    URL.revokeObjectURL(exportUrl);
  }
}

// Dashboard/CustomBackupsView: shows a restore report as plain text in a new tab; markup in the
// report is never parsed as HTML.
function openReportInNewTab(title, content) {
  const newWindow = window.open();
  newWindow.document.write('<pre></pre>');
  newWindow.document.close();
  newWindow.document.querySelector('pre').textContent = content;
  newWindow.document.title = title;
}
