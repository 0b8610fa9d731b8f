/*
 * Integer field whose value is a long; its empty body adds nothing to IntegerFieldBase.
 */
namespace Lordatec.Framework.Presentation.Razor;

public class LongIntegerField : IntegerFieldBase<long>
{
}
