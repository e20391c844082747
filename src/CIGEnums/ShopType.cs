/*
 * Shop sections: currencies, three building kinds, decorations and cranes, lowercase.
 */
namespace CIGEnums
{
    public enum ShopType
    {
        shop_currencies,
        shop_residential,
        shop_commercial,
        shop_community,
        shop_decorations,
        shop_cranes,
    }
}
