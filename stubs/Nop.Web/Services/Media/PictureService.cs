// Stand-in for the host (nopCommerce): product pictures and their URLs (Picture.VirtualPath). Not the real host.
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Media;
using Nop.Data;
using Nop.Services.Catalog;

namespace Nop.Services.Media
{
    public interface IPictureService
    {
        Task<Picture> GetProductPictureAsync(Product product, string attributesXml);
        Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0);
    }

    public class PictureService : IPictureService
    {
        private readonly IRepository<Picture> _pictureRepository;
        private readonly IRepository<ProductPicture> _productPictureRepository;
        private readonly IProductAttributeParser _productAttributeParser;

        public PictureService(IRepository<Picture> pictureRepository, IRepository<ProductPicture> productPictureRepository,
            IProductAttributeParser productAttributeParser)
        {
            _pictureRepository = pictureRepository;
            _productPictureRepository = productPictureRepository;
            _productAttributeParser = productAttributeParser;
        }

        public async Task<Picture> GetProductPictureAsync(Product product, string attributesXml)
        {
            if (product == null)
                return null;
            var pictureId = (await _productAttributeParser.FindProductAttributeCombinationAsync(product, attributesXml))?.PictureId ?? 0;
            if (pictureId == 0 && !string.IsNullOrEmpty(attributesXml))
                pictureId = (await _productAttributeParser.ParseProductAttributeValuesAsync(attributesXml))
                    .FirstOrDefault(v => v.PictureId > 0)?.PictureId ?? 0;
            if (pictureId == 0)
                pictureId = _productPictureRepository.Table.Where(pp => pp.ProductId == product.Id)
                    .OrderBy(pp => pp.DisplayOrder).ThenBy(pp => pp.Id).Select(pp => pp.PictureId).FirstOrDefault();
            return pictureId > 0 ? await _pictureRepository.GetByIdAsync(pictureId) : null;
        }

        /// <summary>
        /// targetSize is ignored and a null picture gives an empty URL, whereas nopCommerce builds
        /// a resized thumbnail URL and by default falls back to its default image.
        /// </summary>
        public Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0)
        {
            return Task.FromResult((picture?.VirtualPath ?? string.Empty, picture));
        }
    }
}
