using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;
using Syncfusion.Blazor.DropDowns;

namespace Pelravel.Web.Morema.Client.Components.Resources;

/// <summary>
/// Represents information about a resource.
/// </summary>
public class ResourceInfo : ComponentBase
{

    /// <summary>
    /// Gets or sets the resource entries displayed in the resource information card.
    /// </summary>
    [Parameter, EditorRequired]
    public required List<ResourceEntryResponse> Data { get; set; }

    /// <summary>
    /// Gets or sets the title to be displayed for the resource information card.
    /// </summary>
    [Parameter, EditorRequired]
    public required string DataTitle { get; set; }

    /// <summary>
    /// Gets or sets the identifier for the title element in the resource information component.
    /// </summary>
    private string TitleId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the unique identifier for the row element in the resource information component.
    /// </summary>
    private string RowId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the service used for localization purposes.
    /// </summary>
    [Inject]
    public required ILocalizationService LocalizationService { get; set; }

    /// <summary>
    /// Initializes the component.
    /// </summary>
    protected override void OnInitialized()
    {
        // The title goes into the ids unchanged, so spaces in it end up in the id.
        TitleId = "resource-info-title-" + DataTitle;
        RowId = "resource-info-row-" + DataTitle;
    }

    /// <summary>
    /// Renders the card with the title and a localized label and value for each entry.
    /// </summary>
    /// <param name="builder">The render tree builder.</param>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card card-style card-height");
        // The inner div holds both the title and the row of entries.
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "card-body card-content");

        builder.OpenElement(6, "h5");
        builder.AddAttribute(7, "id", TitleId);
        builder.AddAttribute(8, "class", "card-title");
        builder.AddContent(10, DataTitle);
        builder.CloseElement();

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "id", RowId);
        builder.AddAttribute(14, "class", "row");
        // Each entry gets its own column; three fit per row on large screens.
        foreach (var entry in Data)
        {
            // Spaces and tabs become hyphens, so "Cost Center" gives
            // "resource-info-field-Cost-Center"; entries with equal names share an id.
            var fieldId = "resource-info-field-" + entry.Name.Replace(" ", "-").Replace("\t", "-");
            var valueId = fieldId + "-value";

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "col-lg-4");
            builder.OpenElement(19, "label");
            builder.AddAttribute(20, "id", fieldId);
            // The name is passed through localization as a key.
            builder.AddContent(22, (string)LocalizationService[entry.Name]);
            builder.CloseElement();
            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "id", valueId);
            // The value is also looked up as a localization key, not shown raw.
            builder.AddContent(27, (string)LocalizationService[entry.Value]);
            builder.CloseElement();
            // Closes the column div opened for this entry.
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
