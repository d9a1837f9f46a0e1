// Stand-in for the host (nopCommerce): PDF service contract; the plug-in injects it but calls nothing on it. Not the real host.
namespace Nop.Services.Common
{
    public interface IPdfService
    {
    }

    public class PdfService : IPdfService
    {
    }
}
