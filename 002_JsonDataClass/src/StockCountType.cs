/*
 * Eight stock count kinds; an unset field defaults to WholeWarehouse, value 0.
 */
namespace JsonDataClass
{
    public enum StockCountType
    {
        WholeWarehouse,
        SelectedBin,
        MovementTransaction,
        SelectedSKU,
        SelectedCategory,
        SelectedSubCategory,
        SelectedSubCategory2,
        Blind
    }
}
