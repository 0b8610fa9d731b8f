/*
 * Checks the object mapper that the constructor installs. It covers converting a nested object to
 * IData and back, deep copying, proxying an interface over a DataDictionary, and subtracting two
 * data dictionaries so that only the differences remain. Paths such as "Address.City" and
 * "Numbers[1]" address nested members and list items inside the data.
 */
using Lordatec.Framework.Common.Data;
using Lordatec.Framework.Common.ObjectMapping;

namespace Lordatec.Framework.Common.Tests;

public class ObjectMappingTests
{
    public class Customer
    {
        public string? Name { get; set; }
        public Address? Address { get; set; }
        public List<int>? Numbers { get; set; }
    }

    /// <summary>
    /// Location has only a getter, yet the test writes through it, so the proxy must hand out a
    /// nested proxy over the same data.
    /// </summary>
    public interface ISettings : ITypedDataAccess
    {
        string? Name { get; set; }
        int Count { get; set; }
        ILocation Location { get; }
    }

    public interface ILocation : ITypedDataAccess
    {
        string? Path { get; set; }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so the mapper is installed before every test.
    /// </summary>
    public ObjectMappingTests() => Mapper.Use();

    private static Customer NewCustomer() => new()
    {
        Name = "Dr. Lee",
        Address = new Address { City = "Berlin", Street = "Main St" },
        Numbers = [1, 2],
    };

    [Fact]
    public void Nested_object_maps_to_data_and_back()
    {
        var data = NewCustomer().ConvertTo<IData>();

        Assert.Equal("Berlin", data.Get<string>("Address.City"));
        // Index 1 of the list [1, 2] is 2.
        Assert.Equal(2, data.Get<int>("Numbers[1]"));

        var copy = data.ConvertTo<Customer>();
        Assert.Equal("Dr. Lee", copy.Name);
        // A new Address counts as equal here, so Address must compare by value.
        Assert.Equal(new Address { City = "Berlin", Street = "Main St" }, copy.Address);
        Assert.Equal([1, 2], copy.Numbers);
    }

    [Fact]
    public void Deep_copy_copies_the_nested_objects_too()
    {
        var original = NewCustomer();

        var copy = original.DeepCopy()!;

        // Different instances with equal values show that the nested address was copied, not
        // shared.
        Assert.NotSame(original.Address, copy.Address);
        Assert.Equal(original.Address, copy.Address);
        Assert.NotSame(original.Numbers, copy.Numbers);
    }

    [Fact]
    public void Interface_proxy_reads_and_writes_the_data_beneath_it()
    {
        IData data = new DataDictionary();

        // The proxy writes straight into the dictionary without copying it, as RevealData
        // returning the same instance shows.
        var settings = (ISettings)((object)data).ProxyTo(typeof(ISettings));
        settings.Name = "Backup";
        settings.Count = 3;
        settings.Location.Path = "/data";

        Assert.Equal("Backup", data.Get<string>("Name"));
        Assert.Equal(3, settings.Count);
        Assert.Equal("/data", data.Get<string>("Location.Path"));
        Assert.Same(data, settings.RevealData());
    }

    [Fact]
    public void Subtract_keeps_only_what_changed()
    {
        var before = new Customer { Name = "A", Address = new Address { City = "Berlin" }, Numbers = [1] }.ConvertTo<IDataDictionary>();
        var after = new Customer { Name = "A", Address = new Address { City = "Bonn" }, Numbers = [1] }.ConvertTo<IDataDictionary>();

        // Only Address.City differs (Berlin against Bonn). Name and Numbers are equal and drop
        // out, and the nested result keeps just City.
        var changes = DataDictionaryExtension.Subtract(after, before);

        Assert.Equal(["Address"], changes.Keys);
        Assert.Equal(["City"], ((IDataDictionary)changes["Address"]).Keys);
    }
}
