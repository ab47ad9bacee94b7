/*
 * Registers Mapster rules for the trip and resource-marker models in the global TypeAdapterConfig,
 * so ConfigureTrip must run before those types are adapted. The global:: prefix is needed because
 * this class's own name, Mapster, would otherwise hide the library namespace.
 */
using NetTopologySuite.Geometries;
using Pelravel.Services.MoremaWebApi.Models.Requests.TripLogs;
using Pelravel.Services.MoremaWebApi.Models.Responses;
using Pelravel.Web.Morema.Shared.Models;
using Pelravel.Web.Morema.Shared.ViewModels;

namespace Pelravel.Web.Morema.Client.Configurations;
public static class Mapster
{
    public static void ConfigureTrip()
    {
        // A Point maps to itself, so geometries pass through as the same instance instead of being
        // copied member by member.
        global::Mapster.TypeAdapterConfig<Point, Point>
            .NewConfig()
            .MapWith(point => point);

        global::Mapster.TypeAdapterConfig<TripResponse, TripViewModel>.NewConfig();
        // Only TripType is named explicitly. Every other member relies on Mapster's default
        // same-name matching.
        global::Mapster.TypeAdapterConfig<TripViewModel, TripUpdateRequest>.NewConfig()
            .Map(x => x.TripType, x => x.TripType);

        global::Mapster.TypeAdapterConfig<ResourceMarkerResponse, ResourceMarkerInfoModel>.NewConfig()
            .Map(x => x.Description, x => x.Description)
            .Map(x => x.ResourceIdentifier, x => x.ResourceIdentifier)
            .Map(x => x.ResourceName, x => x.ResourceName)
            .Map(x => x.Address, x => x.Address)
            .Map(x => x.Make, x => x.Make)
            .Map(x => x.Model, x => x.Model)
            .Map(x => x.AmountDrivenM, x => x.AmountDrivenM)
            .Map(x => x.TripDuration, x => x.TripDuration)
            .Map(x => x.IsActive, x => x.IsActive);
    }
}
