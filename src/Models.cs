/*
 * Defines two enums: a side, A or B, and four file comparison outcomes.
 */
namespace SyviBex
{
    public enum ProjectSide
    {
        A,
        B
    }

    public enum FileStatus
    {
        Identical,
        Different,
        OnlyInA,
        OnlyInB
    }
}
