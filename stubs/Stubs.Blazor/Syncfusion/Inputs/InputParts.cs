// Stand-in for Syncfusion.Blazor.Inputs: the uploader's parts and events, the numeric box's events and their
// arguments, written from the client's calls. Not Syncfusion's code.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Stubs.Blazor.Sf;

namespace Syncfusion.Blazor.Inputs;

/// <summary>
/// Only two values here; Syncfusion's FloatLabelType also has Always.
/// </summary>
public enum FloatLabelType { Never, Auto }

public class NumericTextBoxEvents<TValue> : BaseComponent
{
    [CascadingParameter] private SfNumericTextBox<TValue>? Owner { get; set; }
    [Parameter] public EventCallback<ChangeEventArgs<TValue>> ValueChange { get; set; }

    protected override void OnParametersSet()
    {
        if (Owner is not null) Owner.Events = this;
    }
}

public class ChangeEventArgs<TValue>
{
    public TValue Value { get; set; } = default!;
}

public partial class SfUploader
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public bool ShowFileList { get; set; } = true;
    [Parameter] public bool AllowMultiple { get; set; } = true;
    [Parameter] public bool AutoUpload { get; set; } = true;
    [Parameter] public bool ShowProgressBar { get; set; }

    internal UploaderEvents? Events { get; set; }
    internal List<UploaderUploadedFiles> Uploaded { get; } = new();
    private readonly List<FileInfo> _picked = new();
    private readonly HashSet<string> _removed = new();

    /// <summary>Files given by the parent, then files picked here that the parent has not listed yet.</summary>
    private IEnumerable<FileInfo> Files
    {
        get
        {
            var given = Uploaded.Select(f => new FileInfo { Name = f.FullName, Size = f.Size, Type = f.Type ?? "" })
                .Where(f => !_removed.Contains(f.Name)).ToList();
            return given.Concat(_picked.Where(p => given.All(g => g.Name != p.Name)));
        }
    }

    internal void Changed() => InvokeAsync(StateHasChanged);

    private async Task OnPicked(InputFileChangeEventArgs e)
    {
        var files = (AllowMultiple ? e.GetMultipleFiles(100) : new[] { e.File })
            .Select(f => new UploadFiles { File = f, FileInfo = new FileInfo { Name = f.Name, Size = f.Size, Type = Path.GetExtension(f.Name) } })
            .ToList();
        foreach (var file in files)
        {
            _removed.Remove(file.FileInfo.Name);
            _picked.Add(file.FileInfo);
        }
        if (Events is not null) await Events.ValueChange.InvokeAsync(new UploadChangeEventArgs { Files = files });
    }

    private async Task Remove(FileInfo file)
    {
        _removed.Add(file.Name);
        _picked.RemoveAll(p => p.Name == file.Name);
        if (Events is not null) await Events.OnRemove.InvokeAsync(new RemovingEventArgs { FilesData = new() { file } });
    }
}

public class UploaderEvents : BaseComponent
{
    [CascadingParameter] private SfUploader? Uploader { get; set; }
    [Parameter] public EventCallback<UploadChangeEventArgs> ValueChange { get; set; }
    [Parameter] public EventCallback<RemovingEventArgs> OnRemove { get; set; }

    protected override void OnParametersSet()
    {
        if (Uploader is not null) Uploader.Events = this;
    }
}

/// <summary>Holds the UploaderUploadedFiles of an SfUploader.</summary>
public class UploaderFiles : Holder { }

/// <summary>A file already uploaded: Name without and Type with the extension's dot.</summary>
public class UploaderUploadedFiles : BaseComponent, IDisposable
{
    [CascadingParameter] private SfUploader? Uploader { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public double Size { get; set; }
    [Parameter] public string? Type { get; set; }

    internal string FullName => string.IsNullOrEmpty(Type) || (Name ?? "").EndsWith(Type) ? Name ?? "" : Name + (Type.StartsWith('.') ? Type : "." + Type);

    protected override void OnInitialized()
    {
        Uploader?.Uploaded.Add(this);
        Uploader?.Changed();
    }

    public void Dispose()
    {
        if (Uploader?.Uploaded.Remove(this) == true) Uploader.Changed();
    }
}

public class UploadChangeEventArgs
{
    public List<UploadFiles> Files { get; set; } = new();
}

public class UploadFiles
{
    public IBrowserFile File { get; set; } = default!;
    public FileInfo FileInfo { get; set; } = new();
}

/// <summary>A listed file; Name includes the extension.</summary>
public class FileInfo
{
    /// <summary>
    /// Syncfusion's FileInfo also carries status, id, MIME type and raw file; this stub keeps only
    /// name, size and type.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public double Size { get; set; }
    public string Type { get; set; } = string.Empty;
}

public class RemovingEventArgs
{
    public List<FileInfo> FilesData { get; set; } = new();
}
