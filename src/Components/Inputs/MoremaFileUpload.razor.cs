using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;
using Syncfusion.Blazor.DropDowns;
using Syncfusion.Blazor.Inputs;

namespace Pelravel.Web.Morema.Client.Components.Inputs;
/// <summary>
/// Blazor component for uploading files with configurable behavior.
/// </summary>
public class MoremaFileUpload : ComponentBase
{

    /// <summary>
    /// Gets or sets the destination where uploaded files will be saved.
    /// </summary>
    [Parameter]
    public string? UploadDestination { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the uploaded file list should be displayed.
    /// </summary>
    [Parameter]
    public bool ShowFileList { get; set; } = false;

    /// <summary>
    /// Gets or sets the unique identifier for the resource associated with the uploaded files.
    /// </summary>
    [Parameter, EditorRequired]
    public Guid ResourceId { get; set; }

    /// <summary>
    /// Gets or sets the event callback triggered when the upload process is completed.
    /// </summary>
    [Parameter]
    public EventCallback<List<FileResource>> OnUploadDone { get; set; }

    /// <summary>
    /// Gets or sets the event callback that is triggered when a file is removed from the uploader.
    /// </summary>
    [Parameter]
    public EventCallback<List<FileResource>> OnFileRemoved { get; set; }

    /// <summary>
    /// Gets or sets the collection of file resources that have been uploaded.
    /// </summary>
    [Parameter]
    public List<FileResource>? UploadedFiles { get; set; }

    /// <summary>
    /// Gets or sets the service used for handling file operations.
    /// </summary>
    [Inject]
    private IFileService FileService { get; set; } = default!;

    /// <summary>
    /// Gets or sets the service used for handling localization.
    /// </summary>
    [Inject]
    private ILocalizationService LocalizationService { get; set; } = default!;

    /// <summary>
    /// Renders the uploader together with the already uploaded files.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The uploader always allows several files and uploads as soon as they are picked, so
        // OnChange can receive more than one file per event.
        builder.OpenComponent<SfUploader>(0);
        builder.AddComponentParameter(1, "ShowFileList", ShowFileList);
        builder.AddComponentParameter(2, "AllowMultiple", true);
        builder.AddComponentParameter(3, "AutoUpload", true);
        builder.AddComponentParameter(4, "ShowProgressBar", false);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(uploaderBuilder =>
        {
            uploaderBuilder.OpenComponent<UploaderEvents>(6);
            // ValueChange drives the upload through the file service; the uploader is given no
            // save URL here.
            uploaderBuilder.AddComponentParameter(7, "ValueChange", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.UploadChangeEventArgs>(this, OnChange));
            uploaderBuilder.AddComponentParameter(8, "OnRemove", EventCallback.Factory.Create<Syncfusion.Blazor.Inputs.RemovingEventArgs>(this, OnRemove));
            uploaderBuilder.CloseComponent();

            // Without a list there is nothing to preload, so the uploader starts empty.
            if (UploadedFiles != null)
            {
                uploaderBuilder.OpenComponent<UploaderFiles>(9);
                uploaderBuilder.AddAttribute(10, "ChildContent", (RenderFragment)(filesBuilder =>
                {
                    foreach (var uploadedFile in UploadedFiles)
                    {
                        // The uploader takes name and type separately; for "report.pdf" this gives
                        // "report" and ".pdf".
                        var name = System.IO.Path.GetFileNameWithoutExtension(uploadedFile.FileName);
                        var extension = System.IO.Path.GetExtension(uploadedFile.FileName);

                        filesBuilder.OpenComponent<UploaderUploadedFiles>(11);
                        filesBuilder.AddComponentParameter(12, "Name", name);
                        filesBuilder.AddComponentParameter(13, "Size", (double)uploadedFile.FileSize);
                        filesBuilder.AddComponentParameter(14, "Type", extension);
                        // Keyed by resource id so two uploaded files with the same name keep
                        // separate entries when the list changes.
                        filesBuilder.SetKey(uploadedFile.FileResourceId);
                        filesBuilder.CloseComponent();
                    }
                }));
                uploaderBuilder.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Initiates the file upload process and adds the uploaded files to the specified destination in the resource.
    /// </summary>
    /// <param name="args">The arguments containing the information of the uploaded file.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task OnChange(Syncfusion.Blazor.Inputs.UploadChangeEventArgs args)
    {
        // All files of one change event are collected and reported together in a single
        // OnUploadDone call.
        var newFiles = new List<FileResource>();

        foreach (var file in args.Files)
        {
            // Each file is read with a cap of 512000 bytes, and files are uploaded one after
            // another, not in parallel.
            var newGuid = await FileService.UploadFile(ResourceId, file.File.OpenReadStream(512000), file.FileInfo.Name);

            newFiles.Add(new FileResource
            {
                FileResourceId = newGuid,
                FileSize = (long)file.FileInfo.Size,
                FileName = file.FileInfo.Name ?? ""
            });
        }

        // The new files join UploadedFiles (a list of its own when the parent gave none), so they
        // can be removed; only the files of this event are passed on.
        (UploadedFiles ??= []).AddRange(newFiles);
        await OnUploadDone.InvokeAsync(newFiles);
    }

    /// <summary>
    /// Removes the files from the file service.
    /// </summary>
    /// <param name="arg">The RemovingEventArgs object containing the files to be removed.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    private async Task OnRemove(Syncfusion.Blazor.Inputs.RemovingEventArgs arg)
    {
        
        foreach (var file in arg.FilesData)
        {
            // Files are matched by name only, so with duplicate names the first match is removed;
            // First throws if no uploaded file has that name.
            var fileToBeRemoved = UploadedFiles.First(x => x.FileName == file.Name);
            var success = await FileService.RemoveFile(ResourceId, fileToBeRemoved.FileResourceId);

            // A failed removal leaves the list unchanged and raises no callback.
            if (success)
            {
                UploadedFiles.RemoveAll(x => x.FileResourceId == fileToBeRemoved.FileResourceId);
                // The callback gets the same list instance after each single removal, so it fires
                // once per removed file.
                await OnFileRemoved.InvokeAsync(UploadedFiles);
            }
                

        }
                        
    }

}
