namespace Lordatec.Framework.Presentation
{
    /// <summary>
    /// A model whose changes are tracked and validated; the EditModelExtension methods work on it
    /// through <see cref="IEditModelImpl"/>.
    /// </summary>
    public interface IEditModel
    {
    }
}
