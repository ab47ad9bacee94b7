// Stand-in for Syncfusion.Blazor.Buttons' icon names and change arguments, written from the client's calls.
// Not Syncfusion's code.
namespace Syncfusion.Blazor.Buttons;

/// <summary>Icons drawn by the stand-in's stylesheet; the client casts 197 for its link column.</summary>
public enum IconName
{
    Open = 197,
}

public class ChangeEventArgs<TChecked>
{
    public bool Checked { get; set; }
}
