// Stand-in for the host (nopCommerce): downloads (uploaded files). Not the real host.
using Nop.Core.Domain.Media;
using Nop.Data;

namespace Nop.Services.Media
{
    public interface IDownloadService
    {
        Task<Download> GetDownloadByGuidAsync(Guid downloadGuid);
    }

    public class DownloadService : IDownloadService
    {
        private readonly IRepository<Download> _downloadRepository;

        public DownloadService(IRepository<Download> downloadRepository)
        {
            _downloadRepository = downloadRepository;
        }

        public Task<Download> GetDownloadByGuidAsync(Guid downloadGuid)
        {
            return Task.FromResult(downloadGuid == Guid.Empty ? null
                : _downloadRepository.Table.FirstOrDefault(d => d.DownloadGuid == downloadGuid));
        }
    }
}
