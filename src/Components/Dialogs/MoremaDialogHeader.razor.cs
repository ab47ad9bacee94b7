/*
 * Renders its child content through MoremaHeaderText, so dialog header text goes through that
 * component instead of being placed directly.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Components.Text;

namespace Pelravel.Web.Morema.Client.Components.Dialogs
{
    public class MoremaDialogHeader : ComponentBase
    {
        [Parameter] public RenderFragment ChildContent { get; set; }

        /// <summary>
        /// Renders the child content as header text.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MoremaHeaderText>(0);
            // The parent's fragment is wrapped and added as MoremaHeaderText's own child content;
            // when none is given, nothing is added.
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(content => content.AddContent(2, ChildContent)));
            builder.CloseComponent();
        }
    }
}
