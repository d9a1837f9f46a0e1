// Stand-in for the host (nopCommerce): custom address attributes. The stand-in defines no address attributes, so there is nothing to parse or warn about. Not the real host.
using Microsoft.AspNetCore.Http;

namespace Nop.Services.Common
{
    public interface IAddressAttributeParser
    {
        Task<string> ParseCustomAddressAttributesAsync(IFormCollection form);
        Task<IList<string>> GetAttributeWarningsAsync(string attributesXml);
    }

    public class AddressAttributeParser : IAddressAttributeParser
    {
        public Task<string> ParseCustomAddressAttributesAsync(IFormCollection form)
        {
            ArgumentNullException.ThrowIfNull(form);
            return Task.FromResult(string.Empty);
        }

        public Task<IList<string>> GetAttributeWarningsAsync(string attributesXml) => Task.FromResult<IList<string>>(new List<string>());
    }
}
