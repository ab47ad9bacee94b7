/*
 * Renders a paperclip icon in a trip grid cell; clicking it opens a dialog for viewing, uploading
 * and removing that trip's attachments. OnInitialized takes the trip from the Context parameter
 * and keeps its trip and resource ids. OpenDialog reloads the trip and its files through the
 * injected services before they are shown. The upload component then reports its changes back
 * through AddAttachments and AttachmentRemoved, which keep CurrentTrip up to date. Every dialog
 * action goes through the AttachmentDialog reference, which exists only after the first render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Syncfusion.Blazor.Buttons;
using Syncfusion.Blazor.Grids;

using Pelravel.Web.Morema.Client.Components.Button;
using Pelravel.Web.Morema.Client.Components.Dialogs;
using Pelravel.Web.Morema.Client.Components.Inputs;
using Pelravel.Web.Morema.Client.Services;

using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes
{
    public class AttachmentColumn : GridCommandColumn
    {

        #region Override Methods

        /// <summary>
        /// Context must be a TripViewModel, or the cast throws. A null Context fails on reading Id,
        /// so the ids saved here are used for every later reload.
        /// </summary>
        protected override void OnInitialized()
        {
            this.CurrentTrip = (TripViewModel)Context;
            this.TripId = this.CurrentTrip.Id;
            this.ResourceId = this.CurrentTrip.ResourceId;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each column instance writes its own copy of this style block, which gives the icon
            // its hover pointer and background.
            builder.AddMarkupContent(0, "<style>\n    .hover-effect:hover {\n        cursor: pointer;\n        background-color: #d5d5d5;\n    }\n\n</style>\n\n");

            builder.OpenComponent<SfIcon>(1);
            builder.AddComponentParameter(2, "IconCss", "e-flat fa-regular fa-paperclip-vertical hover-effect");
            builder.AddComponentParameter(3, "Title", (string)this.LocalizationService["attachment"]);
            // The handler is created with this component as receiver, so the cell re-renders once
            // the async OpenDialog finishes.
            builder.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OpenDialog));
            builder.CloseComponent();

            builder.AddMarkupContent(5, "\n");

            RenderFragment headerContent = headerBuilder =>
            {
                headerBuilder.AddContent(10, (string)this.LocalizationService["attachment"]);
            };

            RenderFragment bodyContent = bodyBuilder =>
            {
                // The upload component gets the Files list loaded in OpenDialog, and it sends its
                // full updated file list to the two callbacks.
                bodyBuilder.OpenComponent<MoremaFileUpload>(12);
                bodyBuilder.AddComponentParameter(13, "UploadedFiles", this.Files);
                bodyBuilder.AddComponentParameter(14, "OnFileRemoved", EventCallback.Factory.Create<List<FileResource>>(this, this.AttachmentRemoved));
                bodyBuilder.AddComponentParameter(15, "OnUploadDone", EventCallback.Factory.Create<List<FileResource>>(this, this.AddAttachments));
                bodyBuilder.AddComponentParameter(16, "ShowFileList", true);
                bodyBuilder.AddComponentParameter(17, "ResourceId", this.ResourceId);
                bodyBuilder.CloseComponent();
            };

            RenderFragment footerContent = footerBuilder =>
            {
                footerBuilder.OpenElement(19, "div");
                footerBuilder.AddAttribute(20, "class", "d-inline-flex");
                footerBuilder.OpenComponent<MoremaButton>(21);
                footerBuilder.AddComponentParameter(22, "ContextContent", (string)this.LocalizationService["cancel"]);
                footerBuilder.AddComponentParameter(23, "CssClass", "");
                footerBuilder.AddComponentParameter(24, "Id", "export-close-button-route");
                footerBuilder.AddComponentParameter(25, "EventId", "export-close-button-route");
                footerBuilder.AddComponentParameter(26, "OnClickEvent", EventCallback.Factory.Create(this, this.HideDialog));
                footerBuilder.CloseComponent();
                footerBuilder.CloseElement();
            };

            // The dialog starts closed. Its header, body and footer fragments use sequence numbers
            // inside the gaps left between the dialog's own frames.
            builder.OpenComponent<MoremaDialog>(6);
            builder.AddComponentParameter(7, "InitialDialogStateOpen", false);
            builder.AddComponentParameter(8, "OnDialogClosed", EventCallback.Factory.Create(this, this.HideDialog));
            builder.AddAttribute(9, "MoremaDialogHeaderContent", headerContent);
            builder.AddAttribute(11, "MoremaDialogBodyContent", bodyContent);
            builder.AddAttribute(18, "MoremaDialogFooterContent", footerContent);
            // AttachmentDialog is assigned only after the render, so HideDialog and OpenDialog
            // work only once the cell has rendered at least once.
            builder.AddComponentReferenceCapture(27, value => this.AttachmentDialog = (MoremaDialog)value);
            builder.CloseComponent();
        }

        #endregion

        #region Private Methods

        private async Task AddAttachments(List<FileResource> files)
        {
            // The service returns the updated trip, which replaces CurrentTrip so later removals
            // match against the new attachment list.
            this.CurrentTrip = await this.TripLogService.AddTripAttachments(this.CurrentTrip, files);
        }

        private async Task AttachmentRemoved(List<FileResource> updatedFiles)
        {
            // The blob ids of the current attachments minus the file ids still listed are the
            // removed ones. For example, blobs {A,B,C} against files {A,C} give toRemove {B}.
            List<Guid> toRemove = this.CurrentTrip.Attachments.Select(x => x.BlobId).Except(updatedFiles.Select(x => x.FileResourceId)).ToList();
            TripViewModel updatedTrip = this.CurrentTrip;
            foreach (Guid file in toRemove)
            {
                // First always finds a match, because every id in toRemove came from this same
                // Attachments list.
                updatedTrip = await this.TripLogService.RemoveTripAttachment(this.CurrentTrip, this.CurrentTrip.Attachments.First(x => x.BlobId == file).AttachmentId);
            }
            this.CurrentTrip = updatedTrip;
        }

        private async Task GetCurrentAttachmentFiles()
        {
            // The files are fetched for the refreshed trip's blob ids. A null result becomes an
            // empty list.
            this.Files = await FileService.GetFiles(this.CurrentTrip.ResourceId, this.CurrentTrip.Attachments.Select(x => x.BlobId).ToList()) ?? new();
            this.StateHasChanged();
        }

        private void HideDialog()
        {
            this.AttachmentDialog.Visible = false;
        }

        private async Task OpenDialog()
        {
            // The resource is fetched first. The dialog then becomes visible before the trip is
            // reloaded, and that reload must come before GetCurrentAttachmentFiles, which reads
            // CurrentTrip.Attachments.
            this.ResourceName = (await this.ResourceService.GetResource(this.ResourceId)).ResourceName;

            this.AttachmentDialog.Visible = true;
            this.CurrentTrip = await this.TripLogService.GetTrip(this.ResourceId, this.TripId);
            
            await this.GetCurrentAttachmentFiles();
            
            this.StateHasChanged();
        }

        #endregion

        #region Private Properties

        [Parameter] public object Context { get; set; } = default!;
        [Inject] public IFileService FileService { get; set; } = default!;

        private MoremaDialog AttachmentDialog { get; set; } = default!;
        private TripViewModel CurrentTrip { get; set; } = default!;
        private List<FileResource> Files { get; set; } = default!;
        [Inject] private ILocalizationService LocalizationService { get; set; } = default!;
        [Inject] private NavigationManager NavigationManager { get; set; } = default!;
        private Guid ResourceId { get; set; } = default!;
        private string ResourceName { get; set; } = string.Empty;
        [Inject] private IResourceService ResourceService { get; set; } = default!;
        private Guid TripId { get; set; } = default!;
        [Inject] private ITripLogService TripLogService { get; set; } = default!;

        #endregion
    }
}
