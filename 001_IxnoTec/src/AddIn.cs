/*
 * Declares two enums, one of line-handling modes and one of text style kinds.
 */
namespace IxnoTec
{
    public enum LineHandlingEnum
    {
        none,
        endOfLine,
        temporaryEOL,
    }

    public enum StringStyleEnum
    {
        none,
        normal,
        label,
        header1,
        errorHeader,
        errorText,
        stats,
    }
}
