using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Pelravel.Web.Morema.Client.Components.Dialogs;
using Pelravel.Web.Morema.Client.Components.Inputs;
using Pelravel.Web.Morema.Client.Services;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;
using Syncfusion.Blazor.Grids;

namespace Pelravel.Web.Morema.Client.Components.Datagrid.CellTemplate.ComplexTypes;

/// <summary>
///     Contains the logic for the expense action
/// </summary>
public partial class ExpenseColumn : GridCommandColumn
{
    /// <summary>
    ///     Gets or sets the context value, sent from context menu
    /// </summary>
    [Parameter] public object Context { get; set; } = null!;

    /// <summary>
    ///     The file service, used to handle files and upload
    /// </summary>
    [Inject] public IFileService FileService { get; set; } = null!;

    /// <summary>
    ///     Current expense, used to fill in new expense values
    /// </summary>
    private TripExpense? CurrentExpense { get; set; }

    /// <summary>
    ///     Current trip, used to fill in new expense values
    /// </summary>
    private TripViewModel CurrentTrip { get; set; } = null!;

    /// <summary>
    ///     Reference of the expense Dialog
    /// </summary>
    private MoremaDialog ExpenseDialog { get; set; } = null!;

    /// <summary>
    ///     Reference of the expense input
    /// </summary>
    private MoremaInputDecimal ExpenseInput { get; set; } = null!;

    /// <summary>
    ///     Reference of the expense title
    /// </summary>
    private MoremaInputText ExpenseTitle { get; set; } = null!;

    /// <summary>
    ///     List of all files belonging to the current expense
    /// </summary>
    private List<FileResource>? Files { get; set; }

    /// <summary>
    ///     If a expense is being updated, gets populated with the current expense Id
    /// </summary>
    public Guid? CurrentExpenseId { get; set; }

    /// <summary>
    ///     The localization service
    /// </summary>
    [Inject]
    private ILocalizationService LocalizationService { get; set; } = null!;

    /// <summary>
    ///     Resource Id, used by the file upload to know what resource belongs to these files. Used to generate blob save
    ///     location
    /// </summary>
    private Guid ResourceId { get; set; }

    /// <summary>
    ///     The resource services, used to handle resources
    /// </summary>
    [Inject]
    private IResourceService ResourceService { get; set; } = null!;

    /// <summary>
    ///     Boolean to show file upload, or expense list
    /// </summary>
    private bool ShowExpenseUpload { get; set; }

    /// <summary>
    ///     Trip Id, used to know which trip these expenses belongs to. Used to find trip expense files
    /// </summary>
    private Guid TripId { get; set; }

    /// <summary>
    ///     The trip log service, containing logic for obtaining trips from the database
    /// </summary>
    [Inject]
    private ITripLogService TripLogService { get; set; } = null!;

    /// <summary>
    /// Context is expected to be the row's TripViewModel; the cast throws for any other type. The
    /// ids are kept so the dialog can reload the trip later.
    /// </summary>
    protected override void OnInitialized()
    {
        //Known result
        CurrentTrip = (TripViewModel)Context;
        TripId = CurrentTrip.Id;
        ResourceId = CurrentTrip.ResourceId;
    }

    /// <summary>
    ///     Gets files from blob storage belonging to the current expense
    /// </summary>
    /// <param name="expenseId">Id of the expense</param>
    private async Task GetCurrentExpenseFiles(Guid expenseId)
    {
        CurrentExpense = CurrentTrip?.Expenses.Find(x => x.ExpenseId == expenseId);
        CurrentExpenseId = CurrentExpense?.ExpenseId;
        // Looks the expense up again by the id found above and passes a copy of its blob ids; a
        // null result from the file service becomes an empty list so the upload component always
        // gets a list.
        Files = await FileService.GetFiles(CurrentTrip.ResourceId, [.. CurrentTrip.Expenses.First(x => x.ExpenseId == CurrentExpense?.ExpenseId).BlobIds]) ?? [];
        // Switches the dialog body from the expense list to the edit form for the selected
        // expense.
        ShowExpenseUpload = true;
        ShowExpenses = false;
        StateHasChanged();
    }

    /// <summary>
    ///     Hides the trip expense dialog
    /// </summary>
    private void HideDialog()
    {
        // Also resets the form flag so the next open starts from the expense list.
        ExpenseDialog.Visible = false;
        ShowExpenseUpload = false;
    }

    /// <summary>
    ///     Fills in values for the expense input component
    /// </summary>
    private void OnDecimalRendered()
    {
        // Runs when the input has rendered, so the component reference exists; with no current
        // expense the input keeps its empty value for a new entry.
        if (CurrentExpense != null)
        {
            ExpenseInput.Value = CurrentExpense.Amount;
        }
    }

    /// <summary>
    ///     Fills in the title for the expense input component
    /// </summary>
    private void OnTextRendered()
    {
        if (CurrentExpense != null)
        {
            ExpenseTitle.TextValue = CurrentExpense.Title;
        }
    }

    /// <summary>
    ///     Opens dialog and gets in expenses
    /// </summary>
    private async Task OpenDialog()
    {
        // The resource name is loaded first, then the dialog is shown with the list view, and the
        // trip is fetched again so the list reflects stored expenses rather than the grid row.
        ResourceName = (await ResourceService.GetResource(ResourceId)).ResourceName;
        ShowExpenses = true;
        ExpenseDialog.Visible = true;
        CurrentTrip = await TripLogService.GetTrip(ResourceId, TripId);
        StateHasChanged();
    }

    /// <summary>
    ///     Updates the expense table, and adds or updates the expense through the trip log service
    /// </summary>
    /// <param name="files">List of files</param>
    /// <param name="amount">Amount of expense</param>
    /// <param name="title">Title of expense</param>
    /// <param name="expenseId">Id of the expense, or null for a new expense</param>
    private async Task UpdateExpenses(List<FileResource> files, double amount, string title, Guid? expenseId)
    {
        Files = files;
        // Both branches below overwrite this again from the returned expense, so this value only
        // holds if the service call throws or returns no list.
        CurrentExpenseId = expenseId;
        List<TripExpense>? result;

        // Without a selected expense or an id the change is treated as a new expense, even when
        // only a file was uploaded or removed.
        if (CurrentExpense == null || expenseId is null)
        {
            result = await TripLogService.AddTripExpense(CurrentTrip, files, amount, title);
            // A new expense is recognised as the one entry in the returned list whose id is not
            // yet in CurrentTrip.Expenses, so this must run before CurrentTrip.Expenses is
            // replaced below; First throws if no such entry exists. A failed call gives no list and
            // leaves the ids as they were.
            CurrentExpense = result?.First(x => !CurrentTrip.Expenses.Exists(y => y.ExpenseId == x.ExpenseId));
            CurrentExpenseId = CurrentExpense?.ExpenseId ?? CurrentExpenseId;
        }
        else
        {
            result = await TripLogService.UpdateTripExpense(CurrentTrip, files, amount, title, (Guid)expenseId);
            CurrentExpense = result?.First(x => x.ExpenseId == expenseId);
            CurrentExpenseId = CurrentExpense?.ExpenseId ?? CurrentExpenseId;
        }

        // The trip's expense list is only replaced by a non-empty result, so a null or empty
        // answer from the service leaves the shown list as it was.
        if (result != null && result.Count > 0)
        {
            CurrentTrip.Expenses = result;
        }

        StateHasChanged();
    }

    /// <summary>
    ///     Saves the expense through the trip log service and closes the dialog
    /// </summary>
    private async Task SaveExpenseChanges()
    {
        List<TripExpense>? result;

        // A create button click clears CurrentExpense, so this path adds a new expense even if
        // CurrentExpenseId still holds an earlier id.
        if (CurrentExpense == null || CurrentExpenseId is null)
        {
            result = await TripLogService.AddTripExpense(CurrentTrip, Files,  ExpenseInput.Value, ExpenseTitle.TextValue);
            // Same rule as in UpdateExpenses: the new expense is the returned entry absent from
            // CurrentTrip.Expenses, so this lookup has to happen before the list is replaced.
            CurrentExpense = result?.First(x => !CurrentTrip.Expenses.Exists(y => y.ExpenseId == x.ExpenseId));
            CurrentExpenseId = CurrentExpense?.ExpenseId ?? CurrentExpenseId;
        }
        else
        {
            result = await TripLogService.UpdateTripExpense(CurrentTrip, Files, ExpenseInput.Value,  ExpenseTitle.TextValue, (Guid)CurrentExpenseId);
            CurrentExpense = result?.First(x => x.ExpenseId == CurrentExpenseId);
            CurrentExpenseId = CurrentExpense?.ExpenseId ?? CurrentExpenseId;
        }

        if (result != null && result.Count > 0)
        {
            CurrentTrip.Expenses = result;
        }

        ExpenseDialog.Visible = false;
        StateHasChanged();
    }

    private string ResourceName { get; set; } = string.Empty;
    private bool ShowExpenses { get; set; } = true;
}
