/*
 * Trip log contract for a resource: paged latest or time-ranged trip listings, single trips and
 * their routes, and edits to trips, expenses and attachments. Adding or updating an expense takes
 * the trip plus new file resources and returns a nullable expense list, while attachment calls and
 * expense removal return the trip.
 */
using NetTopologySuite.Geometries;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;

namespace Pelravel.Web.Morema.Client.Services
{
    public interface ITripLogService
    {
        Task<Page<TripViewModel>> GetTripLogLatest(Guid resourceId, int? skip, int? take);
        Task<Page<TripViewModel>> GetTripsOverTime(Guid resourceId, DateTime? startUtc, DateTime? endUtc, int? skip, int? take);
        Task<TripViewModel> GetTrip(Guid resourceId, Guid tripId);
        /// <summary>
        /// The route is a nullable list of NetTopologySuite point lists.
        /// </summary>
        Task<List<List<Point>>?> GetTripRoute(Guid resourceId, Guid tripId);
        Task UpdateTrip(TripViewModel trip);
        Task<List<TripExpense>?> AddTripExpense(TripViewModel trip, List<FileResource> newFileResources, double amount, string title);
        Task<List<TripExpense>?> UpdateTripExpense(TripViewModel trip, List<FileResource> newFileResources, double amount, string title, Guid expenseId);
        Task<TripViewModel> RemoveTripExpense(TripViewModel trip, Guid expenseId);
        Task<TripViewModel> AddTripAttachments(TripViewModel trip, List<FileResource> newFileResources, Guid? attachmentId = null);
        Task<TripViewModel> RemoveTripAttachment(TripViewModel trip, Guid attachmentId);
    }
}
