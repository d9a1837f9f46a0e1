// Stand-in for the host (nopCommerce): pickup point lookup result and the pickup point settings. Not the real host.
using Nop.Core.Configuration;
using Nop.Core.Domain.Shipping;

namespace Nop.Services.Shipping.Pickup
{
    public class GetPickupPointsResponse
    {
        public IList<PickupPoint> PickupPoints { get; set; } = new List<PickupPoint>();
        public IList<string> Errors { get; set; } = new List<string>();
        public bool Success => !Errors.Any();
    }

    public class StorePickupPointSettings : ISettings
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string ZipPostalCode { get; set; }
        public string CountryCode { get; set; }
        public string OpeningHours { get; set; }
        public decimal PickupFee { get; set; }
    }
}
