// Stand-in for Syncfusion.Blazor.Popups' dialog events, written from the client's calls. Not Syncfusion's code.
using Microsoft.AspNetCore.Components;

namespace Syncfusion.Blazor.Popups;

public class DialogEvents : BaseComponent
{
    [CascadingParameter] private SfDialog? Dialog { get; set; }
    [Parameter] public EventCallback<CloseEventArgs> Closed { get; set; }

    protected override void OnParametersSet()
    {
        if (Dialog is not null) Dialog.Events = this;
    }
}

public class CloseEventArgs { }
