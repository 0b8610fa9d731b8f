namespace Lordatec.Framework;

/// <summary>
/// Marks settings classes whose default values a product or installation may customize.
/// </summary>
public interface ICustomizableDefaults
{
}
