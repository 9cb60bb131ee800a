/*
 * Declares fixes to picture URIs for catalog, basket and campaign items. Each method returns void,
 * so any change lands on the given items themselves.
 */
using GarroVia.Core.Models.Basket;
using GarroVia.Core.Models.Catalog;
using GarroVia.Core.Models.Marketing;
using System.Collections.Generic;

namespace GarroVia.Core.Services.FixUri
{
    public interface IFixUriService
    {
        void FixCatalogItemPictureUri(IEnumerable<CatalogItem> catalogItems);

        void FixBasketItemPictureUri(IEnumerable<BasketItem> basketItems);

        void FixCampaignItemPictureUri(IEnumerable<CampaignItem> campaignItems);
    }
}
