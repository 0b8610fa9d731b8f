namespace Lordatec.Framework.Common.ObjectMapping
{
    /// <summary>
    /// The object mapper: converts, populates and proxies objects (see <see cref="Map"/>).
    /// </summary>
    public interface IMapObjects : IConvertObjects, IPopulateObjects, IProxyObjects
    {
    }
}
