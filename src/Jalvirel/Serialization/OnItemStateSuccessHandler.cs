/*
 * Callback signature that takes a single ItemState and returns nothing.
 */
namespace Jalvirel.Serialization
{
    public delegate void OnItemStateSuccessHandler(ItemState itemState);
}
