/*
 * Three nested grouping levels, Group, SubGroup and SubSubGroup, numbered 0 to 2.
 */
namespace JsonDataClass
{
    public enum GroupType
    {
        Group,
        SubGroup,
        SubSubGroup
    }
}
