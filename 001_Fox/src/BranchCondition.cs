/// <summary>
/// Item conditions numbered from OTHER at zero to NONE at eight.
/// </summary>
public enum BranchCondition
{
    OTHER = 0,
    NEW = 1,
    GOOD = 2,
    FAIR = 3,
    POOR = 4,
    USED = 5,
    REFURBISHED = 6,
    EXCELLENT = 7,
    NONE = 8
}
