/*
 * Lists comparison choices: equality, inequality and the four ordering operators.
 */
namespace Lorvomex.Detal.DataAccess.Services;

public enum ComparisonType
{
    Equal,
    NotEqual,
    Greater,
    GreaterOrEqual,
    Smaller,
    SmallerOrEqual
}
