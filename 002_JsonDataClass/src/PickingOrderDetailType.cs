/*
 * Line change kinds for picking orders: Update (0), Add (1) and Delete (2).
 */
namespace JsonDataClass
{
    public enum PickingOrderDetailType
    {
        Update,
        Add,
        Delete
    }
}
