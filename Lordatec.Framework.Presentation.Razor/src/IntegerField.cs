/*
 * An integer field that uses IntegerFieldBase's behaviour unchanged for int values.
 */
namespace Lordatec.Framework.Presentation.Razor;

public class IntegerField : IntegerFieldBase<int>
{
}
