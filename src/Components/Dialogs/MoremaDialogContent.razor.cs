using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Pelravel.Web.Morema.Client.Components.Dialogs
{
    /// <summary>
    /// Holds the body of a dialog; its child content is rendered as it is.
    /// </summary>
    public class MoremaDialogContent : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Renders the child content.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, ChildContent);
        }
    }
}
