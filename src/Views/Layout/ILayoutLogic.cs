/*
 * Layout contract with an async Initialize returning a bool and an IsInitialized flag.
 */
namespace Pelravel.Web.Morema.Client.Views.Layout
{
    public interface ILayoutLogic
    {
        bool IsInitialized { get; }
        Task<bool> Initialize();
    }
}
