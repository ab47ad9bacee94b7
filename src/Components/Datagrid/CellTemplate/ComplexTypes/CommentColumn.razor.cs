/*
 * Renders a comment icon in a trip grid cell; clicking it opens a dialog where the trip's comment
 * is edited and saved. The trip comes from the Context parameter when the component initialises.
 * OpenDialog reloads it by resource and trip id, so the text area shows the latest stored comment.
 * SaveComment reads the text straight from the captured text area component, writes it into
 * CurrentTrip and sends the trip to the service before closing. Both dialog methods depend on
 * CommentDialog and _commentInput, which are set only by reference capture during rendering.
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

using Pelravel.Web.Morema.Shared.ViewModels;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes
{
    public class CommentColumn : GridCommandColumn
    {
        #region Private Fields

        /// <summary>
        /// Holds the rendered text area so that SaveComment can read what the user typed. There is
        /// no binding back into CurrentTrip.
        /// </summary>
        private MoremaInputTextArea _commentInput = default!;

        #endregion

        #region Overridden Methods

        protected override async Task OnInitializedAsync()
        {
            // Context must be a TripViewModel, or the cast throws. There is no await here, so the
            // ids are set before the first render.
            this.CurrentTrip = (TripViewModel)Context;
            this.TripId = this.CurrentTrip.Id;
            this.ResourceId = this.CurrentTrip.ResourceId;
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<style>\n    .hover-effect:hover {\n        cursor: pointer;\n        background-color: #d5d5d5;\n    }\n\n</style>\n\n");

            builder.OpenComponent<SfIcon>(1);
            builder.AddComponentParameter(2, "IconCss", "e-flat fa-regular fa-comment hover-effect");
            builder.AddComponentParameter(3, "Title", (string)this.LocalizationService["comment"]);
            builder.AddComponentParameter(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.OpenDialog));
            builder.CloseComponent();

            builder.AddMarkupContent(5, "\n\n");

            RenderFragment headerContent = headerBuilder =>
            {
                headerBuilder.AddContent(10, (string)this.LocalizationService["comment"]);
            };

            RenderFragment bodyContent = bodyBuilder =>
            {
                bodyBuilder.OpenElement(12, "div");
                bodyBuilder.AddAttribute(13, "class", "d-flex flex-column");
                bodyBuilder.OpenComponent<MoremaInputTextArea>(14);
                // The null-conditional passes a null value instead of throwing if CurrentTrip is
                // null. The value is refreshed on each render after OpenDialog reloads the trip.
                bodyBuilder.AddComponentParameter(15, "Value", this.CurrentTrip?.Comment);
                // This capture is what makes _commentInput available to SaveComment after the body
                // has rendered.
                bodyBuilder.AddComponentReferenceCapture(16, value => this._commentInput = (MoremaInputTextArea)value);
                bodyBuilder.CloseComponent();
                bodyBuilder.CloseElement();
            };

            RenderFragment footerContent = footerBuilder =>
            {
                footerBuilder.OpenElement(18, "div");
                footerBuilder.AddAttribute(19, "class", "d-inline-flex");

                footerBuilder.OpenComponent<MoremaButton>(20);
                footerBuilder.AddComponentParameter(21, "ContextContent", (string)this.LocalizationService["cancel"]);
                footerBuilder.AddComponentParameter(22, "EventId", "cancel-triplog-button");
                footerBuilder.AddComponentParameter(23, "Id", "cancel-triplog-button");
                footerBuilder.AddComponentParameter(24, "OnClickEvent", EventCallback.Factory.Create(this, this.HideDialog));
                footerBuilder.CloseComponent();

                footerBuilder.AddMarkupContent(25, "\n            ");

                footerBuilder.OpenComponent<MoremaButton>(26);
                footerBuilder.AddComponentParameter(27, "ContextContent", (string)this.LocalizationService["save"]);
                footerBuilder.AddComponentParameter(28, "EventId", "save-triplog-button");
                footerBuilder.AddComponentParameter(29, "Id", "save-triplog-button");
                // The save callback uses this component as receiver, so the cell re-renders after
                // the async save completes.
                footerBuilder.AddComponentParameter(30, "OnClickEvent", EventCallback.Factory.Create(this, this.SaveComment));
                footerBuilder.CloseComponent();

                footerBuilder.CloseElement();
            };

            builder.OpenComponent<MoremaDialog>(6);
            builder.AddComponentParameter(7, "InitialDialogStateOpen", false);
            builder.AddComponentParameter(8, "OnDialogClosed", EventCallback.Factory.Create(this, this.HideDialog));
            builder.AddAttribute(9, "MoremaDialogHeaderContent", headerContent);
            builder.AddAttribute(11, "MoremaDialogBodyContent", bodyContent);
            builder.AddAttribute(17, "MoremaDialogFooterContent", footerContent);
            // CommentDialog is assigned only after the render, and HideDialog, OpenDialog and
            // SaveComment all need it.
            builder.AddComponentReferenceCapture(31, value => this.CommentDialog = (MoremaDialog)value);
            builder.CloseComponent();
        }

        #endregion

        #region Private Methods

        private void HideDialog()
        {
            this.CommentDialog.Visible = false;
        }

        private async Task OpenDialog()
        {
            // The dialog opens at once. The trip is then reloaded, and StateHasChanged re-renders
            // the text area with the fresh comment.
            this.CommentDialog.Visible = true;
            this.CurrentTrip = await this.TripLogService.GetTrip(this.ResourceId, this.TripId);
            StateHasChanged();
        }

        private async Task SaveComment()
        {
            // The typed text is copied into CurrentTrip before UpdateTrip is called, so the
            // service receives the edited comment. The dialog is hidden only after that call
            // returns.
            this.CurrentTrip.Comment = this._commentInput.Value;
            await this.TripLogService.UpdateTrip(this.CurrentTrip);
            this.CommentDialog.Visible = false;
            this.HideDialog();
            StateHasChanged();
        }

        #endregion

        #region Public Properties

        public MoremaDialog CommentDialog { get; set; } = default!;
        [Parameter] public object Context { get; set; } = default!;

        #endregion

        #region Private Properties

        private TripViewModel CurrentTrip { get; set; } = default!;
        [Inject] private ILocalizationService LocalizationService { get; set; } = default!;
        private Guid ResourceId { get; set; } = default!;
        [Inject] private IResourceService ResourceService { get; set; } = default!;
        private Guid TripId { get; set; } = default!;
        [Inject] private ITripLogService TripLogService { get; set; } = default!;

        #endregion
    }
}
