using System.Resources;

namespace Pelravel.Web.Morema.Shared.Resources;

/// <summary>
/// Strongly typed access to Language.resx; also the type IStringLocalizer&lt;Language&gt; reads.
/// </summary>
public class Language
{
    private static ResourceManager? _resourceManager;

    public static ResourceManager ResourceManager =>
        _resourceManager ??= new ResourceManager(typeof(Language).FullName!, typeof(Language).Assembly);
}
