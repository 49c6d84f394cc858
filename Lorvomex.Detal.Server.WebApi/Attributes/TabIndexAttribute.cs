/*
 * Marks a property, at most once, with an integer tab index that is fixed when the attribute is
 * created.
 */
namespace Lorvomex.Detal.Server.WebApi.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public class TabIndexAttribute : Attribute
{
    public TabIndexAttribute(int tabIndex)
    {
        TabIndex = tabIndex;
    }

    public int TabIndex { get; }
}
