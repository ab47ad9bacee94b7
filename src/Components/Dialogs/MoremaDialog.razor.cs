/*
 * Wraps a Syncfusion SfDialog as a modal that fills 80% by 70% of the element matched by
 * "#base-container", with a close icon and Escape to close. Its header, body and footer templates
 * are filled from the three content fragments the parent passes in. Visibility lives in Visible:
 * it is passed down on every render and written back through VisibleChanged when the dialog opens
 * or closes itself. When SfDialog raises its Closed event, the component forwards it to the
 * parent's OnDialogClosed callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Syncfusion.Blazor.Popups;

namespace Pelravel.Web.Morema.Client.Components.Dialogs
{
    public class MoremaDialog : ComponentBase
    {
        /// <summary>
        /// Content of the generic dialog component.
        /// </summary>
        [Parameter] public RenderFragment ChildContent { get; set; }

        [Parameter] public RenderFragment MoremaDialogHeaderContent { get; set; }
        [Parameter] public RenderFragment MoremaDialogBodyContent { get; set; }
        [Parameter] public RenderFragment MoremaDialogFooterContent { get; set; }

        [Parameter] public bool? InitialDialogStateOpen { get; set; }
        [Parameter] public EventCallback OnDialogInitialized { get; set; }
        [Parameter] public EventCallback OnDialogClosed { get; set; }
        /// <summary>
        /// Not a parameter, so a new value set from outside reaches SfDialog only when this
        /// component renders again.
        /// </summary>
        public bool Visible { get; set; }

        private async Task Closed()
        {
            await OnDialogClosed.InvokeAsync();
        }

        /// <summary>
        /// Renders a modal dialog with header, body and footer templates.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<SfDialog>(0);
            builder.AddComponentParameter(1, "Width", "80%");
            builder.AddComponentParameter(2, "Height", "70%");
            builder.AddComponentParameter(3, "CloseOnEscape", true);
            builder.AddComponentParameter(4, "ShowCloseIcon", true);
            builder.AddComponentParameter(5, "IsModal", true);
            builder.AddComponentParameter(6, "Target", "#base-container");
            builder.AddComponentParameter(7, "ZIndex", 1600d);
            builder.AddComponentParameter(8, "Visible", Visible);
            // Writes the dialog's own show or hide back into Visible, so after the user closes it
            // with Escape or the icon, the next render passes false rather than the stale true and
            // does not reopen it.
            builder.AddComponentParameter(9, "VisibleChanged", EventCallback.Factory.Create<bool>(this, value => Visible = value));
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<DialogEvents>(11);
                // Closed takes no arguments, so the CloseEventArgs are dropped; passing this as
                // receiver makes Blazor re-render this component once the handler finishes.
                content.AddComponentParameter(12, "Closed", EventCallback.Factory.Create<CloseEventArgs>(this, Closed));
                content.CloseComponent();
                content.OpenComponent<DialogTemplates>(13);
                // Each template wraps the parent's fragment in a new one; a fragment left unset
                // adds nothing, so that region renders empty.
                content.AddComponentParameter(14, "Header", (RenderFragment)(header => header.AddContent(15, MoremaDialogHeaderContent)));
                content.AddComponentParameter(16, "Content", (RenderFragment)(body => body.AddContent(17, MoremaDialogBodyContent)));
                content.AddComponentParameter(18, "FooterTemplate", (RenderFragment)(footer => footer.AddContent(19, MoremaDialogFooterContent)));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
