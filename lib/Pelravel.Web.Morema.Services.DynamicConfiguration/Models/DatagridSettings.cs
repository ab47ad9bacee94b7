/*
 * Holds the per-user defaults for data grid paging and toolbar switches. Every setter goes through
 * the base Set, so changing a loaded instance raises PropertyChanged and triggers a save.
 */
namespace Pelravel.Web.Morema.Services.DynamicConfiguration.Models;

/// <summary>
/// Paging and toolbar of every data grid.
/// </summary>
public class DatagridSettings : DynamicSettings
{
    private int _pageSize = 20;
    /// <summary>
    /// The page size choices are strings. The default PageSize of 20 matches the "20" entry.
    /// </summary>
    private string[] _pageSizes = ["10", "20", "50", "100"];
    private bool _columnsChooserEnabled = true;
    private bool _searchEnabled = true;
    private bool _pdfExportEnabled = true;
    private bool _excelExportEnabled = true;
    private bool _csvExportEnabled = true;

    /// <summary>
    /// Setting the same value again raises nothing, because Set compares before it assigns.
    /// </summary>
    public int PageSize { get => _pageSize; set => Set(ref _pageSize, value); }
    public string[] PageSizes { get => _pageSizes; set => Set(ref _pageSizes, value); }
    public bool ColumnsChooserEnabled { get => _columnsChooserEnabled; set => Set(ref _columnsChooserEnabled, value); }
    public bool SearchEnabled { get => _searchEnabled; set => Set(ref _searchEnabled, value); }
    public bool PdfExportEnabled { get => _pdfExportEnabled; set => Set(ref _pdfExportEnabled, value); }
    public bool ExcelExportEnabled { get => _excelExportEnabled; set => Set(ref _excelExportEnabled, value); }
    public bool CsvExportEnabled { get => _csvExportEnabled; set => Set(ref _csvExportEnabled, value); }
}
