/*
 * A one-way binding converter that treats the bound value as a string key and returns the matching
 * application-level resource, or null when that key is absent.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Lordatec.CloudDrive.Agent.Tray;

public sealed class NameToResourceConverter : IValueConverter
{

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        var resourceKey = (string)value;
        return Application.Current.Resources[resourceKey];
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new Exception("The method or operation is not implemented.");
    }

}
