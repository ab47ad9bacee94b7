/*
 * Navigates back to the URL of the second-to-last breadcrumb in the list supplied by the parent.
 */
using Microsoft.AspNetCore.Components;

namespace Pelravel.Web.Morema.Client.Components.Navigation
{
    public partial class MoremaBreadcrumb : ComponentBase
    {
        [Parameter]
        public List<Breadcrumb> Breadcrumbs { get; set; }
        [Inject]
        public NavigationManager NavigationsManager { get; set; }

        public void Previous()
        {
            // A null list or one with two or fewer entries does nothing; with three entries, Count
            // - 2 is index 1, the entry before the last.
            if (this.Breadcrumbs is not null && this.Breadcrumbs.Count > 2)
            {
                var previousBreadcrumb = Breadcrumbs[Breadcrumbs.Count - 2];

                this.NavigationsManager.NavigateTo(previousBreadcrumb.Url);
            }
        }
    }
}
