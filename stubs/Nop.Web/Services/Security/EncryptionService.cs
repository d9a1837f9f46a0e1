// Stand-in for the host (nopCommerce): encryption service contract; the plug-in injects it but calls nothing on it. Not the real host.
namespace Nop.Services.Security
{
    public interface IEncryptionService
    {
    }

    public class EncryptionService : IEncryptionService
    {
    }
}
